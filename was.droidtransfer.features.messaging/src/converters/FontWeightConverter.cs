/*
 * Maps a bool to a font weight for bound text: true gives Bold, and anything else, including null
 * or a non-bool, gives Normal.
 */
using Microsoft.UI.Text;
using Microsoft.UI.Xaml.Data;
using System;

namespace was.droidtransfer.features.messaging.converters
{
    internal class FontWeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (((value is bool)
                ? ((bool)value)
                : false) == true)
            {
                return FontWeights.Bold;
            }
            else
            {
                return FontWeights.Normal;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // Converts back to true only for a FontWeight equal to Bold. Any other weight, or a
            // value that is not a FontWeight, gives false.
            return value is Windows.UI.Text.FontWeight weight && weight == FontWeights.Bold;
        }
    }
}
