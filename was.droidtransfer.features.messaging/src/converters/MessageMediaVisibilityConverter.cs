/*
 * Decides whether a media preview suits an attachment, going by the extension for its MIME type.
 * Images use the shared MediaFileExtensions check, video accepts only .mp4, and audio accepts
 * .oga, .mp4, .aac or .mp3. A parameter of "Inverse" flips the result. The target type chooses the
 * output form: a bool for bool targets and a Visibility for all others.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using was.droidtransfer.features.data;
using was.droidtransfer.features.messaging.data;
using was.droidtransfer.features.utilities;
using System;

namespace was.droidtransfer.features.messaging.converters
{
    internal class MessageMediaVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// These constants are compared with the extension returned for the MIME type while
        /// ignoring case, so a result such as ".MP4" still matches.
        /// </summary>
        private const string MP4_EXTENSION = ".mp4";
        private const string OGGA_EXTENSION = ".oga";
        private const string AAC_EXTENSION = ".aac";
        private const string MP3_EXTENSION = ".mp3";

        public object Convert(object value, Type targetType, object parameter, string language)
        {
            bool shouldBeVisible = false;
            if (value is IMessageContent content)
            {
                var extension = FileSystemUtilities.GetExtensionForMimeType(content.MimeType);
                // Content types not listed here, such as Document, stay hidden before any
                // inversion.
                shouldBeVisible = content.ContentType switch
                {
                    MessageContentType.Image => MediaFileExtensions.IsSupportedImageExtension(extension),
                    MessageContentType.Video => extension.Equals(MP4_EXTENSION, StringComparison.OrdinalIgnoreCase),
                    MessageContentType.Audio => extension.Equals(OGGA_EXTENSION, StringComparison.OrdinalIgnoreCase)  ||
                                                extension.Equals(MP4_EXTENSION, StringComparison.OrdinalIgnoreCase) ||
                                                extension.Equals(AAC_EXTENSION, StringComparison.OrdinalIgnoreCase) || 
                                                extension.Equals(MP3_EXTENSION, StringComparison.OrdinalIgnoreCase),
                    _ => false,
                };
            }

            
            var parameterString = parameter as string;
            // "Inverse" is matched ignoring case. Inversion also applies to values that are not
            // content, which then become visible or true.
            if (parameterString != null && parameterString.Equals("Inverse", StringComparison.OrdinalIgnoreCase))
            {
                shouldBeVisible = !shouldBeVisible;
            }

            // A bool target, such as an IsEnabled-style property, gets the raw flag. Any other
            // target type gets Visible or Collapsed.
            if (targetType == typeof(bool))
            {
                return shouldBeVisible;
            }
            else
            {
                return shouldBeVisible ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
