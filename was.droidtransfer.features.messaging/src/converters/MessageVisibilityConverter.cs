/*
 * Shows an element for a message only when the contact-address setting is on, the message is not
 * standard, and it was received. Every other case collapses it, including a value that is not a
 * message.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using was.droidtransfer.features.messaging.converters;
using was.droidtransfer.features.messaging.data;

namespace was.droidtransfer.features.messaging.converters
{
    sealed class MessageVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // The global setting is checked first, so turning it off hides the element for every
            // message, whatever its kind or direction.
            if (!MessagingSettingsPage.ShowContactAddress)
            {
                return Visibility.Collapsed;
            }

            if (value is IMessageDetail message)
            {
                if (message.IsStandardMessage)
                {
                    return Visibility.Collapsed;
                }

                // Both Transmit and Status messages end here, because only Receive gets past this
                // test.
                if (message.Direction != MessageDirection.Receive)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return null;
        }
    }
}
