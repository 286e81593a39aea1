/*
 * Drives a video message template: when a container's data item changes, it resets the layout and
 * starts a progress-line animation. It then either shows a downloaded thumbnail or makes sure the
 * video file exists locally and hands its path to the player, checking after each await that the
 * container still holds the same item. Tapping a save target inside the video area downloads the
 * file with live status text and then starts it playing. Save and play buttons and menu items
 * raise two events carrying the message content; the inner binding class makes that content
 * reachable from menu items by copying the item into each control's Tag. InitializeComponent loads
 * the markup once, and Connect attaches handlers by connection id as elements are created.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using was.droidtransfer.features.data;
using was.droidtransfer.features.messaging.data;
using Windows.Foundation;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.UI.Dispatching;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using was.android.communication.client;
using was.droidtransfer.features.controls;

namespace was.droidtransfer.features.messaging.ux
{
    /// <summary>
    /// Named elements are looked up at run time with FindName on the element that raised each
    /// event, so one set of handlers serves every container this dictionary's template produces.
    /// </summary>
    public class MessageContentVideoDataTemplate : global::Microsoft.UI.Xaml.ResourceDictionary, global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2605")]
        private bool _contentLoaded;

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2605")]
        private IBindingLifecycle Bindings;

        /// <summary>
        /// Raised by OnTapSaveVideo with this dictionary as sender and the content taken from a
        /// button's DataContext or a menu item's Tag.
        /// </summary>
        public event EventHandler<IMessageContent>? OnRequestSaveVideoFromMessageContent;

        /// <summary>
        /// Raised by OnTapPlayVideo with this dictionary as sender and the content found the same
        /// way as for the save event.
        /// </summary>
        public event EventHandler<IMessageContent>? OnRequestPreviewVideoInMessageContent;


        public MessageContentVideoDataTemplate()
        {
            // Handlers exist only after this runs, because loading the markup is what leads to
            // Connect attaching them.
            InitializeComponent();
        }

        /// <summary>
        /// Attached in Connect to the root grid's DataContextChanged, so it runs each time a
        /// container gets a new item, not only on first display. Unless every named element
        /// resolves, nothing is touched.
        /// </summary>
        private async void OnLoaded(FrameworkElement sender, DataContextChangedEventArgs args)
        {
            var PreviewContainer = sender.FindName("PreviewContainer") as Grid;
            var VideoPlayer = sender.FindName("VideoPlayer") as VideoFileViewerControl;
            var VideoPreviewContainer = sender.FindName("VideoPreviewContainer") as Grid;
            var PreviewImage = sender.FindName("PreviewImage") as Image;
            var VideoContainer = sender.FindName("VideoContainer") as Grid;
            var VideoOverlayProgressContainer = sender.FindName("VideoOverlayProgressContainer") as Grid;
            var ProgressIndicator = sender.FindName("ProgressIndicator") as Border;
            if(PreviewContainer is null || VideoPlayer is null || VideoPreviewContainer is null || PreviewImage is null || VideoContainer is null || VideoOverlayProgressContainer is null || ProgressIndicator is null)
            {
                return;
            }

            // Resets everything first so a recycled container shows nothing of its previous item
            // while this one loads; only the progress indicator stays visible and animated.
            VideoPlayer.AutoPlay = false;
            VideoPlayer.FilePath = null;
            PreviewContainer.Visibility = Visibility.Collapsed;
            PreviewImage.Source = null;
            VideoPreviewContainer.Visibility = Visibility.Collapsed;
            VideoContainer.Visibility = Visibility.Collapsed;
            VideoOverlayProgressContainer.Visibility = Visibility.Collapsed;
            ProgressIndicator.Visibility = Visibility.Visible;
            AnimateProgressLine(ProgressIndicator);

            // Kept as the raw object so the later checks can compare this exact reference against
            // sender.DataContext after each await.
            var value = args.NewValue;
            var messageContent = value as IMessageContent;
            // A null or non-video item falls back to the placeholder preview and stops the
            // animation.
            if(messageContent is null || messageContent.ContentType != MessageContentType.Video)
            {
                VideoPreviewContainer.Visibility = Visibility.Visible;
                StopProgressLineAnimation(ProgressIndicator);

                return;
            }

            // Loading continues automatically only when ClickToLoadMedia is false; when it is
            // true, the placeholder is shown and the method stops here.
            var dataTypeExpression = !MessagingSettingsPage.ClickToLoadMedia;

            if (dataTypeExpression is bool result && result)
            {

            }
            else
            {

                VideoPreviewContainer.Visibility = Visibility.Visible;
                StopProgressLineAnimation(ProgressIndicator);

                return;
            }

            // The thumbnail route is taken only when the content reports a preview and
            // HelperVersion is at least 5.11; otherwise the whole video is fetched and handed to
            // the player.
            if (messageContent.HasPreview && AndroidClient.HelperVersion >= 5.11)
            {
                var data = await messageContent.DownloadThumbnailAsync(256, CancellationToken.None);
                // A recycled container that got another item meanwhile is left to that item's run.
                if (sender.DataContext != value) return;
                // Null or empty thumbnail bytes give the placeholder instead of an empty image.
                if (data is null || data.Length == 0)
                {
                    VideoPreviewContainer.Visibility = Visibility.Visible;
                    StopProgressLineAnimation(ProgressIndicator);
                    return;
                }

                // The stream is disposed only when the method ends, so it stays open across the
                // awaited SetSourceAsync below.
                using var stream = new MemoryStream(data);
                var image = new BitmapImage();
                await image.SetSourceAsync(stream.AsRandomAccessStream());
                // Checked again because decoding is awaited too, and the container may have moved
                // to another item meanwhile.
                if (sender.DataContext != value) return;

                // On this route only VideoContainer with the thumbnail is shown; PreviewContainer
                // stays collapsed and the player has no path.
                PreviewImage.Source = image;
                VideoContainer.Visibility = Visibility.Visible;
                ProgressIndicator.Visibility = Visibility.Collapsed;
                StopProgressLineAnimation(ProgressIndicator);
                return;
            }
            else
            {

                // Reuses a file already saved under the content's file name; only when none exists
                // is the content fetched and written.
                var localFile = await StorageFileHelper.GetExistingFilePathAsync(messageContent.FileName);
                if (localFile is null)
                {
                    // A result that is not a byte array becomes null through the as cast and takes
                    // the same placeholder path as empty content.
                    var content = await messageContent.GetContentAsync(2, CancellationToken.None) as byte[];
                    if (sender.DataContext != value) return;
                    if (content is null || content.Length == 0)
                    {
                        VideoPreviewContainer.Visibility = Visibility.Visible;
                        StopProgressLineAnimation(ProgressIndicator);
                        return;
                    }

                    // A null path from the write is treated as a failure and shows the
                    // placeholder.
                    var savedFile = await StorageFileHelper.WriteBytesToFileAsync(content, messageContent.FileName);
                    if (sender.DataContext != value) return;
                    if (savedFile is null)
                    {
                        VideoPreviewContainer.Visibility = Visibility.Visible;
                        StopProgressLineAnimation(ProgressIndicator);
                        return;
                    }

                    localFile = savedFile;
                }

                // This last check also covers the route where an existing file was found, which
                // has no check right after its await.
                if (sender.DataContext != value) return;
                // AutoPlay was set to false at the start, so here the player only receives the
                // file and the preview container is revealed.
                VideoPlayer.FilePath = localFile;
                PreviewContainer.Visibility = Visibility.Visible;
                ProgressIndicator.Visibility = Visibility.Collapsed;
                StopProgressLineAnimation(ProgressIndicator);
            }
        }

        /// <summary>
        /// Shows the PreviewButtonOverlay border while the pointer is over the grid wired as
        /// connection 6; the exit handler below hides it again.
        /// </summary>
        private void OnPointerEnteredPreviewImage(object sender, PointerRoutedEventArgs e)
        {
            if (sender is Grid grid && grid.FindName("PreviewButtonOverlay") is Border Border)
            {
                Border.Visibility = Visibility.Visible;
            }
        }

        private void OnPointerExitedPreviewImage(object sender, PointerRoutedEventArgs e)
        {
            if (sender is Grid grid && grid.FindName("PreviewButtonOverlay") is Border Border)
            {
                Border.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Shows the SaveButtonOverlay border while the pointer is over the grid wired as
        /// connection 7; the exit handler below hides it again.
        /// </summary>
        private void OnPointerEnteredVideoContainer(object sender, PointerRoutedEventArgs e)
        {
            if (sender is Grid grid && grid.FindName("SaveButtonOverlay") is Border Border)
            {
                Border.Visibility = Visibility.Visible;
            }
        }

        private void OnPointerExitedVideoContainer(object sender, PointerRoutedEventArgs e)
        {
            if (sender is Grid grid && grid.FindName("SaveButtonOverlay") is Border Border)
            {
                Border.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Also wired to the connection 7 grid. It acts only when the tap landed on an element
        /// whose Tag is "video.save" or on a TextBlock reading "Save", so other taps inside the
        /// container do nothing.
        /// </summary>
        private async void OnTappedVideoContainer(object sender, TappedRoutedEventArgs e)
        {
            if ((e.OriginalSource is FrameworkElement fe && fe.Tag as string == "video.save") || (e.OriginalSource is TextBlock textBlock && textBlock.Text == "Save"))
            {
                // All seven named elements must resolve or the tap is ignored; PreviewImage is
                // only required to exist and is not used afterwards.
                if (sender is FrameworkElement grid && grid.FindName("VideoOverlayContainer") is Grid VideoOverlayContainer && grid.FindName("VideoPlayer") is VideoFileViewerControl VideoPlayer && grid.FindName("VideoOverlayControlsContainer") is Grid VideoOverlayControlsContainer && grid.FindName("PreviewImage") is Image && grid.FindName("VideoOverlayProgressIndicatorLine") is Grid VideoOverlayProgressIndicatorLine && grid.FindName("VideoOverlayProgressContainer") is Grid VideoOverlayProgressContainer && grid.FindName("ProgressIndicator") is Border ProgressIndicator)
                {
                    // Clears the player and swaps the overlay for the progress container that
                    // holds the status text, hiding both the progress line and the indicator.
                    VideoPlayer.AutoPlay = false;
                    VideoPlayer.FilePath = null;
                    VideoOverlayContainer.Visibility = Visibility.Collapsed;
                    VideoOverlayControlsContainer.Visibility = Visibility.Collapsed;
                    VideoOverlayProgressContainer.Visibility = Visibility.Visible;
                    VideoOverlayProgressIndicatorLine.Visibility = Visibility.Collapsed;
                    ProgressIndicator.Visibility = Visibility.Collapsed;
                    // The item is read from the tapped grid at tap time; unlike OnLoaded, the
                    // steps below do not compare it with DataContext again after their awaits.
                    var value = grid.DataContext;
                    var messageContent = value as IMessageContent;
                    // Each early exit restores the idle look: progress container collapsed and
                    // progress line visible again.
                    if (messageContent is null || messageContent.ContentType != MessageContentType.Video)
                    {
                        VideoOverlayProgressContainer.Visibility = Visibility.Collapsed;
                        VideoOverlayProgressIndicatorLine.Visibility = Visibility.Visible;
                        return;
                    }

                    // Same ClickToLoadMedia gate as OnLoaded: when that setting is true, the tap
                    // only restores the idle overlay.
                    var dataTypeExpression = !MessagingSettingsPage.ClickToLoadMedia;

                    if (dataTypeExpression is bool result && result)
                    {

                    }
                    else
                    {

                        VideoOverlayProgressContainer.Visibility = Visibility.Collapsed;
                        VideoOverlayProgressIndicatorLine.Visibility = Visibility.Visible;
                        return;
                    }

                    // An already saved file skips the download and goes straight to playback.
                    var localFile = await StorageFileHelper.GetExistingFilePathAsync(messageContent.FileName);
                    if (localFile is null)
                    {
                        // Creates the target file first so the download has a path to write to; a
                        // null path ends the tap with the idle overlay.
                        localFile = await StorageFileHelper.CreateFileAndGetPathAsync(messageContent.FileName);
                        if (localFile is null)
                        {
                            VideoOverlayProgressContainer.Visibility = Visibility.Collapsed;
                            VideoOverlayProgressIndicatorLine.Visibility = Visibility.Visible;
                            return;
                        }

                        // Progress reporting is optional: the handler is attached only when the
                        // content implements IReportProgress.
                        var progressItem = messageContent as IReportProgress;
                        if (progressItem != null)
                        {
                            progressItem.Progressed += OnProgressed;
                        }

                        // A local function may be used before its declaration. The unsubscribe in
                        // the finally removes this same handler because both delegate conversions
                        // share one closure instance.
                        void OnProgressed(object sender, ProgressEventArgs e)
                        {
                            try
                            {
                                // Posts the update to the container's DispatcherQueue so the
                                // TextBlock is changed on that queue whichever thread raises
                                // Progressed; with no queue, the status is dropped.
                                VideoOverlayProgressContainer.DispatcherQueue?.TryEnqueue(() =>
                                {
                                    var TxtProgressVideo = VideoOverlayProgressContainer.FindName("TxtProgressVideo") as TextBlock;
                                    if (TxtProgressVideo is null)
                                    {
                                        return;
                                    }

                                    // The status string from the event is shown as it is,
                                    // replacing the previous one.
                                    TxtProgressVideo.Text = e.Status;
                                });
                            }
                            catch (OperationCanceledException)
                            {
                                // no longer interested...
                            }
                            catch (Exception)
                            {
                            }
                        }

                        bool downloaded;
                        // Any exception from the download counts as a failed download, and the
                        // finally detaches the progress handler whether the call succeeded,
                        // returned false or threw.
                        try
                        {
                            downloaded = await messageContent.DownloadToFileAsync(localFile, CancellationToken.None);
                        }
                        catch (Exception)
                        {
                            downloaded = false;
                        }

                        finally
                        {
                            if (progressItem != null)
                            {
                                progressItem.Progressed -= OnProgressed;
                            }
                        }

                        // A failed download restores the idle overlay and leaves the player empty.
                        if (!downloaded)
                        {
                            VideoOverlayProgressContainer.Visibility = Visibility.Collapsed;
                            VideoOverlayProgressIndicatorLine.Visibility = Visibility.Visible;
                            return;
                        }
                    }

                    // Unlike OnLoaded, AutoPlay is true when the path is assigned here, and the
                    // overlay container is shown again over the player.
                    VideoPlayer.AutoPlay = true;
                    VideoPlayer.FilePath = localFile;
                    VideoOverlayContainer.Visibility = Visibility.Visible;
                    VideoOverlayProgressContainer.Visibility = Visibility.Collapsed;
                }


            }
        }

        /// <summary>
        /// Wired to buttons 5, 15 and 19 and menu item 21. A button supplies the item through its
        /// DataContext; a menu item, reached through OriginalSource, supplies it through its Tag,
        /// which MessageItemBindings keeps equal to the current item.
        /// </summary>
        private void OnTapSaveVideo(object sender, RoutedEventArgs e)
        {
            if (sender is Button button && button.DataContext is IMessageContent content)
            {
                OnRequestSaveVideoFromMessageContent?.Invoke(this, content);
                return;
            }

            if (e.OriginalSource is MenuFlyoutItem item && item.Tag is IMessageContent tagged)
            {
                OnRequestSaveVideoFromMessageContent?.Invoke(this, tagged);
            }
        }

        /// <summary>
        /// Wired to buttons 16 and 20 and menu item 22, with the same two ways of finding the item
        /// as OnTapSaveVideo.
        /// </summary>
        private void OnTapPlayVideo(object sender, RoutedEventArgs e)
        {
            if (sender is Button button && button.DataContext is IMessageContent content)
            {
                OnRequestPreviewVideoInMessageContent?.Invoke(this, content);
                return;
            }

            if (e.OriginalSource is MenuFlyoutItem item && item.Tag is IMessageContent tagged)
            {
                OnRequestPreviewVideoInMessageContent?.Invoke(this, tagged);
            }
        }

        /// <summary>
        /// Caches the Storyboard in the Border's Tag so each border builds its animation once. A
        /// cached storyboard that is Active is resumed; in any other state it is begun from the
        /// start.
        /// </summary>
        private static void AnimateProgressLine(Border element)
        {
            var sb = element.Tag as Storyboard;
            if(sb is not null)
            {
                if(sb.GetCurrentState() == ClockState.Active)
                {
                    sb.Resume();
                }
                else
                {
                    sb.Begin();
                }

                return;
            }

            sb = LoadingAnimations.CreateAnimateProgressLine(element);

            sb.Begin();
            element.Tag = sb;
        }

        /// <summary>
        /// Does nothing when no storyboard has been cached yet, and calls Stop only when the
        /// storyboard is not already stopped.
        /// </summary>
        private static void StopProgressLineAnimation(Border element)
        {
            var sb = element.Tag as Storyboard;
            if (sb is null)
            {
                return;
            }

            if (sb.GetCurrentState() != ClockState.Stopped)
            {
                sb.Stop();
            }
           
        }


        /// <summary>
        /// Runs once per instance because of _contentLoaded; LoadComponent parses the nested markup
        /// resource and calls Connect for each element that has a connection id.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2605")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;

            _contentLoaded = true;

            global::System.Uri resourceLocator = new global::System.Uri("ms-appx:///features.messaging/UX/MessageContentVideoDataTemplate.xaml");
            global::Microsoft.UI.Xaml.Application.LoadComponent(this, resourceLocator, global::Microsoft.UI.Xaml.Controls.Primitives.ComponentResourceLocation.Nested);
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2605")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void Connect(int connectionId, object target)
        {
            // Each id stands for one element in the markup; ids with no events to attach fall
            // through to the default case.
            switch(connectionId)
            {
            // The grid whose DataContextChanged drives OnLoaded, so every item assignment or
            // recycle restarts loading for that container.
            case 4:
                {
                    global::Microsoft.UI.Xaml.Controls.Grid element4 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                    ((global::Microsoft.UI.Xaml.FrameworkElement)element4).DataContextChanged += this.OnLoaded;
                }
                break;
            case 5:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element5 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element5).Click += this.OnTapSaveVideo;
                }
                break;
            // Pointer enter and exit on this grid toggle the preview overlay.
            case 6:
                {
                    global::Microsoft.UI.Xaml.Controls.Grid element6 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                    ((global::Microsoft.UI.Xaml.UIElement)element6).PointerEntered += this.OnPointerEnteredPreviewImage;
                    ((global::Microsoft.UI.Xaml.UIElement)element6).PointerExited += this.OnPointerExitedPreviewImage;
                }
                break;
            // This grid toggles the save overlay and also handles taps that start the download.
            case 7:
                {
                    global::Microsoft.UI.Xaml.Controls.Grid element7 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                    ((global::Microsoft.UI.Xaml.UIElement)element7).PointerEntered += this.OnPointerEnteredVideoContainer;
                    ((global::Microsoft.UI.Xaml.UIElement)element7).PointerExited += this.OnPointerExitedVideoContainer;
                    ((global::Microsoft.UI.Xaml.UIElement)element7).Tapped += this.OnTappedVideoContainer;
                }
                break;
            case 15:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element15 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element15).Click += this.OnTapSaveVideo;
                }
                break;
            case 16:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element16 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element16).Click += this.OnTapPlayVideo;
                }
                break;
            case 19:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element19 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element19).Click += this.OnTapSaveVideo;
                }
                break;
            case 20:
                {
                    global::Microsoft.UI.Xaml.Controls.Button element20 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element20).Click += this.OnTapPlayVideo;
                }
                break;
            case 21:
                {
                    // MenuFlyoutItem exposes Click directly, so no ButtonBase cast is needed.
                    global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element21 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                    element21.Click += this.OnTapSaveVideo;
                }
                break;
            case 22:
                {
                    global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element22 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                    element22.Click += this.OnTapPlayVideo;
                }
                break;
            default:
                break;
            }
            // Also set here, so a later InitializeComponent call returns at once.
            this._contentLoaded = true;
        }

        /// <summary>
        /// For connection 3, a Border, creates one MessageItemBindings per border, seeds it with
        /// the current DataContext, follows later changes and registers it with the template so
        /// list phases can drive it. Every other id returns null.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2605")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
        {
            global::Microsoft.UI.Xaml.Markup.IComponentConnector returnValue = null;
            if(connectionId == 3)
            {
                {
                    global::Microsoft.UI.Xaml.Controls.Border element3 = (global::Microsoft.UI.Xaml.Controls.Border)target;
                    MessageItemBindings bindings = new MessageItemBindings();
                    returnValue = bindings;
                    bindings.TrySetContent(((global::Microsoft.UI.Xaml.FrameworkElement)element3).DataContext);
                    ((global::Microsoft.UI.Xaml.FrameworkElement)element3).DataContextChanged += bindings.OnDataContextChanged;
                    global::Microsoft.UI.Xaml.DataTemplate.SetExtensionInstance(element3, bindings);
                    global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.SetDataTemplateComponent(element3, bindings);
                }
            }
            return returnValue;
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2605")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private static class TagBinder
        {

            /// <summary>
            /// Tag receives the value as given; a null is replaced only when a targetNullValue is
            /// supplied. Every call in this file passes null for it, so Tag always mirrors the
            /// item, null included.
            /// </summary>
            public static void SetTagValue(global::Microsoft.UI.Xaml.FrameworkElement obj, global::System.Object value, global::System.String targetNullValue)
            {
                if(value == null && (targetNullValue != null))
                {
                    value = (object) global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::System.Object), targetNullValue);
                }
                obj.Tag = value;
            }

        }

        /// <summary>
        /// Keeps the Tag of buttons 15, 16, 19 and 20 and menu items 21 and 22 equal to the current
        /// IMessageContent; the menu item Tags are what OnTapSaveVideo and OnTapPlayVideo read.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2605")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::WinRT.WinRTRuntimeClassNameAttribute("Microsoft.UI.Xaml.IDataTemplateExtension")]
        private class MessageItemBindings :
            global::Microsoft.UI.Xaml.IDataTemplateExtension,
            global::Microsoft.UI.Xaml.Markup.IDataTemplateComponent,
            global::Microsoft.UI.Xaml.Markup.IComponentConnector,
            IBindingLifecycle
        {
            /// <summary>
            /// Holds the last non-null data item; a null DataContext leaves the previous item in
            /// place.
            /// </summary>
            private global::was.droidtransfer.features.messaging.data.IMessageContent lastItem;
            private bool isInitialized;
            /// <summary>
            /// NOT_PHASED is the sign bit and marks an update outside phased loading; phase n is
            /// encoded as 1 &lt;&lt; n.
            /// </summary>
            private const int NOT_PHASED = (1 << 31);
            private const int DATA_CHANGED = (1 << 30);
            /// <summary>
            /// Set on the first phase 0 call so the DataContextChanged handler is detached at most
            /// once, after which list phases drive updates.
            /// </summary>
            private bool removedDataContextHandler;
            /// <summary>
            /// Held weakly so this binding object does not keep the root border alive.
            /// </summary>
            private global::System.WeakReference objRootWeakRef;
            private global::Microsoft.UI.Xaml.Controls.Button obj15;
            private global::Microsoft.UI.Xaml.Controls.Button obj16;
            private global::Microsoft.UI.Xaml.Controls.Button obj19;
            private global::Microsoft.UI.Xaml.Controls.Button obj20;
            private global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem obj21;
            private global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem obj22;

            /// <summary>
            /// Stores element references by connection id; only elements stored here are updated
            /// later.
            /// </summary>
            public void Connect(int connectionId, object target)
            {
                switch(connectionId)
                {
                case 3:
                    {
                        objRootWeakRef = new global::System.WeakReference(global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target));
                    }
                    break;
                case 15:
                    {
                        obj15 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    }
                    break;
                case 16:
                    {
                        obj16 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    }
                    break;
                case 19:
                    {
                        obj19 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    }
                    break;
                case 20:
                    {
                        obj20 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    }
                    break;
                case 21:
                    {
                        obj21 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                    }
                    break;
                case 22:
                    {
                        obj22 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                    }
                    break;
                }
            }

            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2605")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
            {
                // No nested connectors exist in this binding scope, so null is always returned.
                global::Microsoft.UI.Xaml.Markup.IComponentConnector returnValue = null;
                return returnValue;
            }

            /// <summary>
            /// A null new value makes TrySetContent return false, so the Tags keep the previous
            /// item.
            /// </summary>
            public void OnDataContextChanged(global::Microsoft.UI.Xaml.FrameworkElement sender, global::Microsoft.UI.Xaml.DataContextChangedEventArgs args)
            {
                if(TrySetContent(args.NewValue))
                {
                    this.Update();
                }
            }

            public bool ProcessBinding(uint phase)
            {
                throw new global::System.NotSupportedException();
            }

            /// <summary>
            /// nextPhase stays -1 from ProcessBindings, so no later phase is requested.
            /// </summary>
            public int ProcessBindings(global::Microsoft.UI.Xaml.Controls.ContainerContentChangingEventArgs args)
            {
                int nextPhase = -1;
                ProcessBindings(args.Item, args.ItemIndex, (int)(args.Phase), out nextPhase);
                return nextPhase;
            }

            public void ResetTemplate()
            {
                Recycle();
            }

            /// <summary>
            /// Phase 0 takes the item, detaches the DataContextChanged handler once and marks the
            /// bindings as initialized. Update_ then runs with 1 &lt;&lt; phase: phase 0 gives 1,
            /// which matches the mask and sets the Tags, while phase 2 gives 4, which does not.
            /// </summary>
            public void ProcessBindings(object item, int itemIndex, int phase, out int nextPhase)
            {
                nextPhase = -1;
                if (phase == 0)
                {
                    nextPhase = -1;
                    this.TrySetContent(item);
                    if (!removedDataContextHandler)
                    {
                        removedDataContextHandler = true;
                        global::Microsoft.UI.Xaml.Controls.Border element3 = objRootWeakRef.Target as global::Microsoft.UI.Xaml.Controls.Border;
                        if(element3 != null)
                        {
                            element3.DataContextChanged -= this.OnDataContextChanged;
                        }
                    }
                    isInitialized = true;
                }
                // Uses the item passed in directly rather than lastItem.
                Update_(global::WinRT.CastExtensions.As<global::was.droidtransfer.features.messaging.data.IMessageContent>(item), 1 << (int)phase);
            }

            public void Recycle()
            {
            }

            /// <summary>
            /// Updates only when neither a phase 0 call nor Update has run yet.
            /// </summary>
            public void Initialize()
            {
                if(!isInitialized)
                {
                    Update();
                }
            }
            
            /// <summary>
            /// NOT_PHASED always passes the mask test in Update_, so every stored element's Tag is
            /// refreshed from lastItem.
            /// </summary>
            public void Update()
            {
                this.Update_(lastItem, NOT_PHASED);
                isInitialized = true;
            }

            public void StopTracking()
            {
            }

            public void DisconnectUnloadedObject(int connectionId)
            {
                throw new global::System.ArgumentException("No unloadable elements to disconnect.");
            }

            /// <summary>
            /// Returns true only for a non-null root, which is what OnDataContextChanged uses to
            /// decide whether to update.
            /// </summary>
            public bool TrySetContent(object newDataRoot)
            {
                if (newDataRoot != null)
                {
                    lastItem = global::WinRT.CastExtensions.As<global::was.droidtransfer.features.messaging.data.IMessageContent>(newDataRoot);
                    return true;
                }
                return false;
            }

            // Update the entire template by checking phase.
            private void Update_(global::was.droidtransfer.features.messaging.data.IMessageContent item, int phase)
            {
                // Mask worked through: NOT_PHASED | 1 is the sign bit plus 1. Phase value 1 (phase
                // 0) or NOT_PHASED gives a non-zero AND and sets the Tags; phase value 2 (phase 1)
                // gives 0 and skips them.
                if ((phase & (NOT_PHASED | (1 << 0))) != 0)
                {
                    if(obj15 != null)
                    {
                        TagBinder.SetTagValue(obj15, item, null);
                    }
                    if(obj16 != null)
                    {
                        TagBinder.SetTagValue(obj16, item, null);
                    }
                    if(obj19 != null)
                    {
                        TagBinder.SetTagValue(obj19, item, null);
                    }
                    if(obj20 != null)
                    {
                        TagBinder.SetTagValue(obj20, item, null);
                    }
                    if(obj21 != null)
                    {
                        TagBinder.SetTagValue(obj21, item, null);
                    }
                    if(obj22 != null)
                    {
                        TagBinder.SetTagValue(obj22, item, null);
                    }
                }
            }
        }

        /// <summary>
        /// The lifecycle that the Bindings field is typed as and that MessageItemBindings
        /// implements.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2605")]
        private interface IBindingLifecycle
        {
            void Initialize();
            void Update();
            void StopTracking();
            void DisconnectUnloadedObject(int connectionId);
        }

        /// <summary>
        /// Declares a weakly held Parent plus a lookup and a registration of connectors, both keyed
        /// by connection id.
        /// </summary>
        private interface IElementRegistry
        {
            global::System.WeakReference Parent { get; set; }
            bool ContainsElement(int connectionId);
            void RegisterForElementConnection(int connectionId, global::Microsoft.UI.Xaml.Markup.IComponentConnector connector);
        }
    }
}
