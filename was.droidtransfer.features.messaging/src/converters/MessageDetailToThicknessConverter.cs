/*
 * Chooses the padding of a message element: status messages get 10 on the left only, and other
 * messages and non-message values get 10 on every side.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using was.droidtransfer.features.messaging.data;
using System;

namespace was.droidtransfer.features.messaging.converters
{
    public class MessageDetailToThicknessConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // Both conditions must hold, so an IMessageDetail that is not a status message takes
            // the default padding.
            if (value is IMessageDetail messageDetail && messageDetail.IsStatusMessage)
            {
                return new Thickness(left: 10, top: 0, right: 0, bottom: 0);
            }
            return new Thickness(10); // Default padding
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return null;
        }
    }
}
