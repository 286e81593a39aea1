/*
 * Builds the label for a document attachment by putting the last segment of its MIME type into the
 * MessageTypeDocumentWithTypeInfo template. Non-document content and values that are not content
 * give an empty string.
 */
using Microsoft.UI.Xaml.Data;
using was.droidtransfer.features.messaging.data;
using was.droidtransfer.features.utilities;
using System;
using Windows.ApplicationModel.Resources;

namespace was.droidtransfer.features.messaging.converters
{
    internal class DocumentFileNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is not IMessageContent content || content.ContentType != MessageContentType.Document)
            {
                return string.Empty;
            }

            var text = Messages.MessageTypeDocumentWithTypeInfo;
            // Splits on '/' and keeps the last piece, so "application/pdf" gives "pdf". A MIME
            // type with no slash is used whole.
            var tempArray = content.MimeType.Split('/');

            return string.Format(text, tempArray[tempArray.Length - 1]);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
