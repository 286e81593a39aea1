/*
 * A two-position WiFi/USB switch: State holds the selection, and each change starts a storyboard
 * that slides a highlight border and cross-fades four text elements, then raises StateChanged. A
 * press on the background flips the state, and a press on the WiFi or USB part sets that side
 * directly. Hover handlers dim the background and show a hand cursor only over the side that is
 * not selected, and every press handler restores both.
 */
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Animation;
using System;
using Windows.Foundation;

namespace droid_transfer.DeviceConnection
{
    public sealed partial class ConnectionTypeToggle : UserControl
    {

        /// <summary>
        /// Raised only when State takes a different value, after the animation toward it has been
        /// started.
        /// </summary>
        public event EventHandler StateChanged;

        /// <summary>
        /// Starts as WiFiConnection, and the constructor animates to it so the visuals match before
        /// any change.
        /// </summary>
        private EConnectionType _state = EConnectionType.WiFiConnection;
        public EConnectionType State
        {
            get
            {
                return _state;
            }
            set
            {
                // Assigning the current value stops here, so no animation restarts and
                // StateChanged is not raised.
                if (value == _state) return;

                // The field is set before animating and notifying, so StateChanged handlers
                // reading State see the new value.
                _state = value;
                _animateToState(value);
                StateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private InputCursor OriginalInputCursor { get; set; }

        public ConnectionTypeToggle()
        {
            this.InitializeComponent();
            // The WiFi animation slides to X 0, which does not depend on layout size, so it works
            // before measurement.
            _animateToState(_state);
        }

        private void _userControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Until layout has measured borderForeground its width is NaN or 0, so sizing is
            // skipped and the slider keeps its XAML width.
            if (Double.IsNaN(borderForeground.ActualWidth) || borderForeground.ActualWidth == 0)
            {
                return;
            }

            // A 200-wide borderForeground gives a 108-wide slider: half the track plus 8.
            borderSlider.Width = borderForeground.ActualWidth / 2 + 8;
        }

        private void _animateToState(EConnectionType state)
        {
            if (state == EConnectionType.WiFiConnection)
            {
                _animateToWiFi();
            }
            else
            {
                _animateToUSB();
            }
        }

        private void _animateToUSB()
        {

            Storyboard storyboardToUSB = new Storyboard();

            // The slide distance is the slider width minus 8, never below 0, so the 108-wide
            // slider moves to X 100, the far half of a 200-wide track. Without a measured track it
            // moves to 70.
            DoubleAnimation slideToUsb = new DoubleAnimation()
            {
                To = (Double.IsNaN(borderForeground.ActualWidth) || borderForeground.ActualWidth == 0)
                    ? 70 
                    : Math.Max(0, borderSlider.ActualWidth - 8),
                Duration = TimeSpan.FromMilliseconds(200)
            };

            Storyboard.SetTarget(slideToUsb, borderSlider.RenderTransform);
            Storyboard.SetTargetProperty(slideToUsb, "X");
            storyboardToUSB.Children.Add(slideToUsb);

            // The text elements textBlockUSBNotSelected and textBlockWiFiSelected fade out in the
            // first 100 ms, and the other two fade in over the next 100 ms through BeginTime, so
            // the swap ends with the 200 ms slide.
            DoubleAnimation hideWiFiBlock = new DoubleAnimation()
            {
                To = 0,
                Duration = TimeSpan.FromMilliseconds(100)
            };

            Storyboard.SetTarget(hideWiFiBlock, textBlockUSBNotSelected);
            Storyboard.SetTargetProperty(hideWiFiBlock, "Opacity");
            storyboardToUSB.Children.Add(hideWiFiBlock);

            DoubleAnimation showUSBBlock = new DoubleAnimation()
            {
                To = 1,
                Duration = TimeSpan.FromMilliseconds(100),
                BeginTime = TimeSpan.FromMilliseconds(100)
            };

            Storyboard.SetTarget(showUSBBlock, textBlockUSBSelected);
            Storyboard.SetTargetProperty(showUSBBlock, "Opacity");
            storyboardToUSB.Children.Add(showUSBBlock);

            DoubleAnimation hideUSBBlock2 = new DoubleAnimation()
            {
                To = 0,
                Duration = TimeSpan.FromMilliseconds(100)
            };

            Storyboard.SetTarget(hideUSBBlock2, textBlockWiFiSelected);
            Storyboard.SetTargetProperty(hideUSBBlock2, "Opacity");
            storyboardToUSB.Children.Add(hideUSBBlock2);

            DoubleAnimation showWiFiBlock = new DoubleAnimation()
            {
                To = 1,
                Duration = TimeSpan.FromMilliseconds(100),
                BeginTime = TimeSpan.FromMilliseconds(100)
            };

            Storyboard.SetTarget(showWiFiBlock, textBlockWiFiNotSelected);
            Storyboard.SetTargetProperty(showWiFiBlock, "Opacity");
            storyboardToUSB.Children.Add(showWiFiBlock);

            // Begin returns at once, so the State setter raises StateChanged while the visuals are
            // still moving.
            storyboardToUSB.Begin();

        }

        private void _animateToWiFi()
        {

            Storyboard storyboardToWiFi = new Storyboard();

            // Mirrors _animateToUSB: it slides back to X 0 and reverses the four fades with the
            // same timing.
            DoubleAnimation slideToWiFi = new DoubleAnimation()
            {
                To = 0,
                Duration = TimeSpan.FromMilliseconds(200)
            };

            Storyboard.SetTarget(slideToWiFi, borderSlider.RenderTransform);
            Storyboard.SetTargetProperty(slideToWiFi, "X");
            storyboardToWiFi.Children.Add(slideToWiFi);

            DoubleAnimation hideUSBBlock = new DoubleAnimation()
            {
                To = 0,
                Duration = TimeSpan.FromMilliseconds(100)
            };

            Storyboard.SetTarget(hideUSBBlock, textBlockWiFiNotSelected);
            Storyboard.SetTargetProperty(hideUSBBlock, "Opacity");
            storyboardToWiFi.Children.Add(hideUSBBlock);

            DoubleAnimation showWiFiBlock = new DoubleAnimation()
            {
                To = 1,
                Duration = TimeSpan.FromMilliseconds(100),
                BeginTime = TimeSpan.FromMilliseconds(100)
            };

            Storyboard.SetTarget(showWiFiBlock, textBlockWiFiSelected);
            Storyboard.SetTargetProperty(showWiFiBlock, "Opacity");
            storyboardToWiFi.Children.Add(showWiFiBlock);

            DoubleAnimation hideWiFiBlock = new DoubleAnimation()
            {
                To = 0,
                Duration = TimeSpan.FromMilliseconds(100)
            };

            Storyboard.SetTarget(hideWiFiBlock, textBlockUSBSelected);
            Storyboard.SetTargetProperty(hideWiFiBlock, "Opacity");
            storyboardToWiFi.Children.Add(hideWiFiBlock);

            DoubleAnimation showUSBBlock = new DoubleAnimation()
            {
                To = 1,
                Duration = TimeSpan.FromMilliseconds(100),
                BeginTime = TimeSpan.FromMilliseconds(100)
            };

            Storyboard.SetTarget(showUSBBlock, textBlockUSBNotSelected);
            Storyboard.SetTargetProperty(showUSBBlock, "Opacity");
            storyboardToWiFi.Children.Add(showUSBBlock);

            storyboardToWiFi.Begin();

        }

        private void _borderBackground_PointerPressed(object sender, PointerRoutedEventArgs e)
        {
            // Flips between the two values, and the State setter does the animating and notifying.
            State = 
                   State == EConnectionType.WiFiConnection
                   ? EConnectionType.UsbConnection
                   : EConnectionType.WiFiConnection;

            // Marks the event handled so ancestor handlers registered without handledEventsToo do
            // not also react.
            e.Handled = true;

            // After the flip the pointer may rest on the side that is now selected, whose
            // PointerExited returns early, so the dimming and hand cursor are cleared here.
            borderBackground.Opacity = 1.0f;
            this.ProtectedCursor = null;
        }

        private void _borderBackground_PointerEntered(object sender, PointerRoutedEventArgs e)
        {
            e.Handled = true;

            // Over the grid of the side that is already selected there is no hover feedback. If
            // the sender is not one of the two grids, the feedback is applied.
            if ((sender as Grid) == gridWifi && this._state == EConnectionType.WiFiConnection ||
                (sender as Grid) == gridUSB && this._state == EConnectionType.UsbConnection) return;

            // The background dims to 30% and a hand cursor shows that a press will change the
            // state.
            borderBackground.Opacity = 0.3;
            this.ProtectedCursor = Microsoft.UI.Input.InputSystemCursor.Create(InputSystemCursorShape.Hand);
        }

        private void _borderBackground_PointerExited(object sender, PointerRoutedEventArgs e)
        {
            e.Handled = true;

            // Same check as on enter, so leaving the selected side leaves the opacity and cursor
            // as they are.
            if ((sender as Grid) == gridWifi && this._state == EConnectionType.WiFiConnection ||
                (sender as Grid) == gridUSB && this._state == EConnectionType.UsbConnection) return;

            borderBackground.Opacity = 1.0f;
            this.ProtectedCursor = null;
        }

        private void _wifi_PointerPressed(object sender, PointerRoutedEventArgs e)
        {
            // Sets rather than toggles, so pressing the side that is already selected changes
            // nothing.
            State = EConnectionType.WiFiConnection;
            
            e.Handled = true;

            borderBackground.Opacity = 1.0f;
            this.ProtectedCursor = null;
        }

        private void _usb_PointerPressed(object sender, PointerRoutedEventArgs e)
        {
            State = EConnectionType.UsbConnection;

            e.Handled = true;

            borderBackground.Opacity = 1.0f;
            this.ProtectedCursor = null;
        }
    }
}
