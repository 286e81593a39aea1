/*
 * Shows the text body of a message content item by fetching its content synchronously and
 * returning it only when it is a string. Any other value or result gives an empty string.
 */
using Microsoft.UI.Xaml.Data;
using was.droidtransfer.features.messaging.data;
using was.droidtransfer.features.utilities;
using System;
using Windows.ApplicationModel.Resources;

namespace was.droidtransfer.features.messaging.converters
{
    internal class MessageTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is not IMessageContent content)
            {
                return string.Empty;
            }
            // .Result makes the calling thread wait until GetContentAsync completes. An exception
            // thrown by the task surfaces here wrapped in an AggregateException.
            var data = content.GetContentAsync(2).Result;
            // Null or non-string content data gives an empty string rather than passing an object
            // to the text target.
            if (data == null || data is not string sData)
            {
                return string.Empty;
            }
            return sData;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
        
    }
}
