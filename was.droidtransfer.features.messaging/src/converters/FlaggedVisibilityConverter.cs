/*
 * Collapses the bound element for standard messages and shows it for every other message.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using was.droidtransfer.features.messaging.data;

namespace was.droidtransfer.features.messaging.converters
{
    sealed class FlaggedVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // The type test fails for null, so a value that is not a message falls through to
            // Visible, not Collapsed.
            if (value is IMessageDetail message && message.IsStandardMessage)
            {
                return Visibility.Collapsed;
            }

            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return null;
        }
    }
}
