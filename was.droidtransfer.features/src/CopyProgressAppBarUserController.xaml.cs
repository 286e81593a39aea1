/*
 * Shows copy progress as an element inside a command bar. Setting ProgressValue makes the control
 * visible, moves the bar to a percentage of ProgressMaximumValue and raises PropertyChanged so the
 * bound ProgressString text refreshes. Tapping cancel hides the progress parts and raises
 * OnCancelTapped. After a two-second delay on a background task, the whole control is collapsed on
 * the UI thread. Reset clears the counts and custom text and hides the control.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace was.droidtransfer.features
{
    public sealed partial class CopyProgressAppBarUserController : UserControl, ICommandBarElement, INotifyPropertyChanged
    {
        public event EventHandler OnCancelTapped;
        public event PropertyChangedEventHandler PropertyChanged;

        int ProgressBarMaximumValue;
        string ProgressBarCustomString;
        int? ProgressBarCurrentValue;

        public int DynamicOverflowOrder { get; set; }
        public bool IsCompact { get; set; }
        /// <summary>
        /// Fixed at false, so the bar never reports this element as moved into its overflow menu.
        /// </summary>
        public bool IsInOverflow => false;

        public int ProgressMaximumValue { set => ProgressBarMaximumValue = value; get => ProgressBarMaximumValue; }
        public string ProgressString
        {
            get
            {
                // A non-empty custom string takes precedence. Otherwise the text is built from the
                // clamped count, so current 3 and maximum 10 give "3 / 10".
                if (!string.IsNullOrEmpty(ProgressBarCustomString))
                    return ProgressBarCustomString;

                return $"{ProgressBarCurrentValue} / {ProgressBarMaximumValue}";
            }
            set
            {
                ProgressBarCustomString = value;
                // Only ProgressString is raised here, because the count and the bar are not
                // touched.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ProgressString"));
            }
        }

        public int? ProgressValue
        {
            // Returns the bar's percentage rather than the count: setting 5 with a maximum of 20
            // reads back as 25.
            get => (int)ProgressBar.Value;
            set
            {
                this.Visibility = Visibility.Visible;
                ProgressText.Visibility = Visibility.Visible;
                CurrentProgressText.Visibility = Visibility.Collapsed;
                CancelButton.Visibility = Visibility.Visible;
                ProgressBar.Visibility = Visibility.Visible;

                // A null value switches the bar to indeterminate and leaves the stored count, the
                // bar value and the notifications as they were.
                if (value == null)
                {
                    ProgressBar.IsIndeterminate = true;
                }
                else
                {
                    ProgressBar.IsIndeterminate = false;

                    this.ProgressBarCurrentValue = value;
                    
                    if (this.ProgressBarCurrentValue > this.ProgressBarMaximumValue)
                        this.ProgressBarCurrentValue = this.ProgressBarMaximumValue;

                    // Worked from the value passed in, not the clamped field: 5 of 20 gives 25.0.
                    var pv = ((double)value.Value / (double)ProgressBarMaximumValue) * 100.0;

                    ProgressBar.Value = pv;

                    // "ProgressValue" and "ProgressString" are raised here, so the bound
                    // ProgressString text refreshes with each new count.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ProgressValue"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ProgressString"));
                }
            }
        }        

        public CopyProgressAppBarUserController()
        {
            // Set before InitializeComponent so the XAML bindings resolve against this control's
            // own properties.
            this.DataContext = this;
            InitializeComponent();
        }

        private void CancelButton_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            ProgressText.Visibility = Visibility.Collapsed;
            CurrentProgressText.Visibility = Visibility.Visible;
            CancelButton.Visibility = Visibility.Collapsed;
            ProgressBar.Visibility = Visibility.Collapsed;
            ProgressBarCurrentValue = 0;
            ProgressBar.Value = 0;

            try
            {
                // Exceptions from handlers are swallowed so the delayed hide below is still
                // scheduled.
                this.OnCancelTapped?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
            }

            // The continuation runs off the UI thread, which is why HandlePleaseWait goes through
            // the DispatcherQueue.
            Task.Run(() =>
            {
                Thread.Sleep(2000);
            }).ContinueWith(HandlePleaseWait);
        }

        public void Reset()
        {
            ProgressBarMaximumValue = 0;
            ProgressBarCurrentValue = 0;
            ProgressBarCustomString = null;
            ProgressBar.IsIndeterminate = false;
            this.Visibility = Visibility.Collapsed;
        }

        private void HandlePleaseWait(Task _)
        {
            this.DispatcherQueue.TryEnqueue(() =>
            {
                this.Visibility = Visibility.Collapsed;
            });
        }
    }
}
