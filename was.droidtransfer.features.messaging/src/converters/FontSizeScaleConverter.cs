/*
 * Converts a bound string into a font size: text that EmojiValidation.IsEmojiOnly accepts with the
 * argument 3 gets three times the default size, and all other values get the default.
 */
using System;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;

namespace was.droidtransfer.features.messaging.converters
{
    internal class FontSizeScaleConverter : IValueConverter
    {
        /// <summary>
        /// This is read once from a new TextBlock, so the base size follows the framework's default
        /// instead of a hard-coded number.
        /// </summary>
        private static readonly double         DefaultFontSize    = new TextBlock().FontSize;
        
        public object Convert ( object value, Type targetType, object parameter, string language )
        {
            var text = value as string;

            return text != null && EmojiValidation.IsEmojiOnly( text, 3 ) ? DefaultFontSize * 3 : DefaultFontSize;
        }
        
        public        object         ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotSupportedException();
        }
    }
}
