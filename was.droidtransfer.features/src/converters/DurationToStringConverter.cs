namespace was.droidtransfer.features.converters
{
    using System;
    using Microsoft.UI.Xaml.Data;

    public class DurationToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // The parameter can hold several flags, for example minus and ms together, because
            // each is found with Contains and case is ignored.
            bool displayMinus = parameter is string param && param.Contains("minus", StringComparison.OrdinalIgnoreCase);
            int totalSeconds;
            if (value is double durationValue)
            {
                // Fractional seconds round to the nearest whole second, so 59.6 shows as 01:00.
                totalSeconds = (int)Math.Round(durationValue);
            }
            else if (value is float floatValue)
            {
                totalSeconds = (int)Math.Round(floatValue);
            }
            else if (value is decimal decimalValue)
            {
                totalSeconds = (int)Math.Round(decimalValue);
            }
            else if (value is int intValue)
            {
                totalSeconds = intValue;
            }
            else if (value is long longValue)
            {
                // The cast to int truncates large 64-bit values instead of failing.
                totalSeconds = (int)longValue;
            }
            else if (value is uint uintValue)
            {
                totalSeconds = (int)uintValue;
            }
            else if (value is ulong ulongValue)
            {
                totalSeconds = (int)ulongValue;
            }
            else
            {
                // Handle null or non-duration values by returning a placeholder string.
                return displayMinus ? "--:--" : "00:00";
            }

            // Special handling for if the parameter contains "ms", indicating
            // the incoming value is in milliseconds and needs to be converted to seconds.
            if (parameter is string multiplierParam && multiplierParam.Contains("ms", StringComparison.OrdinalIgnoreCase))
            {
                // In ms mode the division truncates, so 1999 becomes 1 second and displays as
                // 00:01.
                totalSeconds /= 1000; // Convert milliseconds back to seconds
            }

            // For example, 3725 seconds gives 1 hour, 125 seconds left over, 2 minutes and 5
            // seconds, shown as 01:02:05.
            if (totalSeconds >= 3600)
            {
                // Hours:Minutes:Seconds format if duration is an hour or more
                int hours = totalSeconds / 3600;
                int remainingSeconds = totalSeconds % 3600;
                int minutes = remainingSeconds / 60;
                int seconds = remainingSeconds % 60;
                return $"{hours:00}:{minutes:00}:{seconds:00}";
            }
            else
            {
                // Minutes:Seconds format if duration is less than an hour
                int minutes = totalSeconds / 60;
                int seconds = totalSeconds % 60;
                // The minus prefix only applies below one hour. With the minus flag, 90 seconds
                // shows as -01:30, while durations of an hour or more never get it.
                return $"{(displayMinus ? "-" : string.Empty)}{minutes:00}:{seconds:00}";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
