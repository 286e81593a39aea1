namespace was.droidtransfer.features.converters
{
    using Microsoft.UI; // Required for Colors
    using Microsoft.UI.Xaml.Data;
    using Microsoft.UI.Xaml.Media;
    using System;

    /// <summary>
    /// Converts System.Boolean values to brushes.
    /// True maps to a black brush, anything else maps to null.
    /// </summary>
    internal class BooleanToBlackBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // Only a boolean true produces a brush. False, null and other types return null, so
            // the bound brush property ends up unset.
            if (value is bool condition && condition)
            {
                // Return the highlight brush if the condition is true
                return new SolidColorBrush(Colors.Black);
            }

            // Return null if the condition is false or value is not a boolean
            // This effectively means no special highlighting.
            return null;
        }

        /// <summary>
        /// Conversion from Brush back to bool is not supported as brushes are a result of the logic, not the source.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // It doesn't make sense to convert a Color or Brush back to a simple boolean state
            // based on this specific highlighting logic.
            return null;
        }
    }
}
