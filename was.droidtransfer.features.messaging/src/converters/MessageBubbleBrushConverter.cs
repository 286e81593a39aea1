/*
 * Chooses the background brush for a message bubble from the message's direction and whether the
 * display is light or dark. Convert serves bindings and takes the theme from
 * Application.Current.RequestedTheme. GetBubbleBrush is public and static, so other code can get
 * the same brush by passing the light/dark flag itself.
 */
using System;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Windows.UI;
using was.droidtransfer.features.messaging.data;

namespace was.droidtransfer.features.messaging.converters
{
    internal class MessageBubbleBrushConverter : IValueConverter
    {
        /// <summary>
        /// The four direction brushes are shared static instances, so every bubble of the same kind
        /// and theme gets the same brush object.
        /// </summary>
        private static readonly SolidColorBrush ReceivedLightBrush = new SolidColorBrush( Color.FromArgb( 0xFF, 0xE5, 0xE4, 0xE4 ) );

        private static readonly SolidColorBrush ReceivedDarkBrush = new SolidColorBrush( Color.FromArgb( 0xFF, 0x44, 0x44, 0x44 ) );

        private static readonly SolidColorBrush SentLightBrush = new SolidColorBrush( Color.FromArgb( 0xFF, 0xBF, 0xF3, 0x43 ) );

        /// <summary>
        /// Unlike the other three brushes, this one has alpha 0x44 instead of 0xFF, so it is partly
        /// transparent.
        /// </summary>
        private static readonly SolidColorBrush SentDarkBrush = new SolidColorBrush( Color.FromArgb( 0x44, 0xBF, 0xF3, 0x43 ) );

        public static bool UseAlternateColors { get; set; }

        public object Convert ( object value, Type targetType, object parameter, string language )
        {
            // A null value or one that is not an IMessageDetail gets a new transparent brush
            // instead of an exception.
            return !( value is IMessageDetail message )
                ? new SolidColorBrush(Colors.Transparent)
                : GetBubbleBrush(message, Application.Current.RequestedTheme == ApplicationTheme.Light);
        }

        public static SolidColorBrush GetBubbleBrush (IMessageDetail message, bool lightDisplay )
        {
            SolidColorBrush brush;

            switch ( message.Direction )
            {
                case MessageDirection.Receive:
                    brush = lightDisplay ? ReceivedLightBrush : ReceivedDarkBrush;
                    break;
                case MessageDirection.Transmit:
                    brush = lightDisplay ? SentLightBrush : SentDarkBrush;
                    break;
                // Any other direction gets a new transparent brush, so a brush is returned for
                // every direction value.
                default:
                    brush = new SolidColorBrush(Colors.Transparent);
                    break;
            }

            return brush;
        }
        
        public object ConvertBack (object value, Type targetType, object parameter, string language)
        {
            throw new NotSupportedException();
        }
    }
}
