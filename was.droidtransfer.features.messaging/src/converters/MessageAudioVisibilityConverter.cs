/*
 * Decides whether an audio element is shown for a message attachment. It is visible only for Audio
 * content whose MIME type exactly matches one of six strings from StringResources. A string
 * parameter that matches another resource, compared ignoring case, inverts the result, so the same
 * converter can show an element exactly when the audio element is hidden.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using was.droidtransfer.features.messaging.data;
using System;

namespace was.droidtransfer.features.messaging.converters
{
    internal class MessageAudioVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            bool shouldBeVisible = false;
            if (value is IMessageContent content && content.ContentType == MessageContentType.Audio)
            {
                var mimeType = content.MimeType;
                // String == is an ordinal, case-sensitive comparison, so a MIME type that differs
                // from a listed string only in case does not match.
                shouldBeVisible = mimeType == StringResources.GetString(12379) ||
                                  mimeType == StringResources.GetString(12356) ||
                                  mimeType == StringResources.GetString(12366) ||
                                  mimeType == StringResources.GetString(12408) ||
                                  mimeType == StringResources.GetString(12397) ||
                                  mimeType == StringResources.GetString(12312);
            }

            var parameterString = parameter as string;
            // The inversion is also applied to non-audio values and non-content values, so with
            // the parameter they become Visible.
            if (parameterString != null && parameterString.Equals(StringResources.GetString(12297), StringComparison.OrdinalIgnoreCase))
            {
                shouldBeVisible = !shouldBeVisible;
            }

            return shouldBeVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
