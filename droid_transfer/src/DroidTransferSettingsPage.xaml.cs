/*
 * Hosts the settings screen, where a list of tagged items drives a frame that shows one settings
 * page per tag. Selecting an item, by a click or through NavigateToTag, raises SelectionChanged,
 * and that handler navigates the frame. For the activation page, the handler also subscribes to
 * that page's completion event and relays it through this page's own OnActivationComplete. The
 * close button and the log button hand off to whoever handles the close event and to the main
 * window.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using System;
using System.Linq;
using was.droidtransfer.features;
using was.droidtransfer.features.music;
using was.droidtransfer.features.photos;
using was.droidtransfer.features.calendars;
using was.droidtransfer.features.contacts;
using was.droidtransfer.features.settings;
using was.droidtransfer.features.calllogs;
using was.droidtransfer.features.messaging;
using was.droidtransfer.features.files;
using Microsoft.UI.Xaml.Navigation;

namespace droid_transfer
{
    public sealed partial class DroidTransferSettingsPage : Page, IActivatablePage
    {
        public event EventHandler<bool> OnActivationComplete;
        public event EventHandler OnCloseButtonClick;
        /// <summary>
        /// Holds the activation page taken from the frame right after navigating to it.
        /// </summary>
        private SettingsActivationPage _settingsActivationPage;
        /// <summary>
        /// Gives read-only access to the split view's pane width and pane background.
        /// </summary>
        public double PaneWidth => splitViewSettings.OpenPaneLength;
        public Brush PaneBackground => splitViewSettings.PaneBackground;
        /// <summary>
        /// Also passed as the navigation parameter to SettingsActivationPage, and set to false in
        /// the constructor.
        /// </summary>
        public bool IsCloseButtonVisible { get => this.buttonClose.Visibility == Visibility.Visible; 
            set => this.buttonClose.Visibility = (value ? Visibility.Visible : Visibility.Collapsed); }

        public DroidTransferSettingsPage()
        {
            // DataContext is set before InitializeComponent so that XAML bindings resolve against
            // this page. With caching disabled, each navigation here builds a new page, which
            // first shows the copy-to-PC settings.
            this.DataContext = this;
            this.InitializeComponent();

            IsCloseButtonVisible = false;
            NavigationCacheMode = NavigationCacheMode.Disabled;

            //  initially set to SettingsCopyToPCPage
            contentFrame?.Navigate(typeof(SettingsCopyToPCPage), null);
        }

        /// <summary>
        /// Selects the first ListViewItem whose Tag equals tag, and the SelectionChanged that
        /// follows does the navigation. An unknown tag changes nothing. A tag that is already
        /// selected raises no event, so the frame stays as it is.
        /// </summary>
        public void NavigateToTag(string tag)
        {
            var navigatedItem = listViewSettings.Items.OfType<Microsoft.UI.Xaml.Controls.ListViewItem>()
                                    .FirstOrDefault(i => i.Tag as string == tag);
            if (navigatedItem != null)
                this.listViewSettings.SelectedItem = navigatedItem;
        }

        public void NavigateToActivationPage()
        {
            NavigateToTag("activation_details");
        }

        private void _listViewSettings_SelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            // Returns when the selection is cleared or is not a ListViewItem. A tag that matches
            // no case also leaves the frame unchanged.
            if (this.listViewSettings.SelectedItem is not ListViewItem selectedItem)
                return;

            // Pages are swapped without a transition animation.
            var transitionInfo = new SuppressNavigationTransitionInfo();
                switch (selectedItem.Tag as string)
                {
                    case "copy_to_pc":
                        contentFrame?.Navigate(typeof(SettingsCopyToPCPage), null, transitionInfo);
                        break;
                    case "music":
                        contentFrame?.Navigate(typeof(MusicSettingsPage), null, transitionInfo);
                        break;
                    case "photos":
                        contentFrame?.Navigate(typeof(PhotosSettingsPage), null, transitionInfo);
                        break;
                    case "calendars":
                        contentFrame?.Navigate(typeof(CalendarsSettingsPage), null, transitionInfo);
                        break;
                    case "contacts":
                        contentFrame?.Navigate(typeof(ContactsSettingsPage), null, transitionInfo);
                        break;
                    case "call_logs":
                        contentFrame?.Navigate(typeof(CallLogsSettingsPage), null, transitionInfo);
                        break;
                    case "messages":
                        contentFrame?.Navigate(typeof(MessagingSettingsPage), null, transitionInfo);
                        break;
                    case "files":
                        contentFrame?.Navigate(typeof(FilesSettingsPage), null, transitionInfo);
                        break;
                    case "activation_details":
                        contentFrame?.Navigate(typeof(SettingsActivationPage), this.IsCloseButtonVisible, transitionInfo);
                        // After Navigate, the frame's Content is the new page, so it is picked up
                        // here to relay its completion event.
                        _settingsActivationPage = contentFrame?.Content as SettingsActivationPage;
                        if (_settingsActivationPage != null)
                        {
                            _settingsActivationPage.OnActivationComplete += _settingsActivationPage_OnActivationComplete;
                        }
                        break;
                    case "general":
                        contentFrame?.Navigate(typeof(SettingsGeneralPage), null, transitionInfo);
                        break;
                    case "updates":
                        contentFrame?.Navigate(typeof(SettingsUpdatePage), null, transitionInfo);
                        break;
                    case "privacy":
                        contentFrame?.Navigate(typeof(SettingsPrivacyPage), null, transitionInfo);
                        break;
                    case "about":
                        contentFrame?.Navigate(typeof(AboutPage), null, transitionInfo);
                        break;
                }
        }

        /// <summary>
        /// Raises the activation result again, with this page as the sender.
        /// </summary>
        private void _settingsActivationPage_OnActivationComplete(object sender, bool e)
        {
            OnActivationComplete?.Invoke(this, e);
        }

        private void _buttonClose_Click(object? sender, RoutedEventArgs e)
        {
            // Closing is left to whoever handles the event, and the page does nothing else itself.
            OnCloseButtonClick?.Invoke(this, EventArgs.Empty);
        }

        private void _buttonLog_Click(object? sender, RoutedEventArgs e)
        {
            MainWindow.ShowLogWindow();
        }
    }
}
