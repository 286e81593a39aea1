/*
 * Describes a media attachment as text by putting the file extension for its MIME type into a
 * localized template from Messages. The template is chosen by content type: audio, video, image or
 * unknown. A value that is not content gives an empty string.
 */
using Microsoft.UI.Xaml.Data;
using was.droidtransfer.features.messaging.data;
using was.droidtransfer.features.utilities;
using System;
using Windows.ApplicationModel.Resources;

namespace was.droidtransfer.features.messaging.converters
{
    internal class MessageContentDescriptionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is not IMessageContent content)
            {
                return string.Empty;
            }

            // The extension is looked up once, before the switch, so every branch, including the
            // fallback, formats the same value.
            var extensionText = FileSystemUtilities.GetExtensionForMimeType(content.MimeType);
            // Document content, and any other type that is not Audio, Video or Image, falls
            // through to MessageTypeUnknownWithTypeInfo.
            return content.ContentType switch
            {
                MessageContentType.Audio => string.Format(Messages.MessageTypeAudioWithTypeInfo, extensionText),
                MessageContentType.Video => string.Format(Messages.MessageTypeVideoWithTypeInfo, extensionText),
                MessageContentType.Image => string.Format(Messages.MessageTypeImageWithTypeInfo, extensionText),
                _ => string.Format(Messages.MessageTypeUnknownWithTypeInfo, extensionText)
            };
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
