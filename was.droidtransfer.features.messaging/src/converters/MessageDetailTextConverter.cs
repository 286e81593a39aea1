/*
 * Passes through the MessageText of an IMessageDetail for display and returns null for any other
 * value. ConvertBack throws, so only one-way bindings work.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using was.droidtransfer.features.messaging.data;
using System;

namespace was.droidtransfer.features.messaging.converters
{
    internal class MessageDetailTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is not IMessageDetail messageDetail)
            {
                return null;
            }
            return messageDetail.MessageText;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
