/*
 * Gives the short localized label for the kind of an attachment from Messages: audio, video or
 * image. Every other content type, and any value that is not IMessageContent, gets
 * MessageTypeUnknown.
 */
using Microsoft.UI.Xaml.Data;
using was.droidtransfer.features.messaging.data;
using was.droidtransfer.features.utilities;
using System;
using Windows.ApplicationModel.Resources;

namespace was.droidtransfer.features.messaging.converters
{
    internal class MessageContentTypeLabelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is not IMessageContent content)
            {
                return Messages.MessageTypeUnknown;
            }

            // Unlike the description converter, this label has no extension, so the MIME type is
            // never read.
            return content.ContentType switch
            {
                MessageContentType.Audio => Messages.MessageTypeAudio,
                MessageContentType.Video => Messages.MessageTypeVideo,
                MessageContentType.Image => Messages.MessageTypeImage,
                _ => Messages.MessageTypeUnknown
            };
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
