/*
 * Maps a double bound in XAML to one of four resource strings by falling thresholds; any value
 * that is not a double gives Unknown, and converting back throws.
 */
using System;
using Microsoft.UI.Xaml.Data;

namespace was.droidtransfer.features.music.converters;

class DurationBucketConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language)
    {
        if (value is double d)
        {
            // Tested from the top down, so 45 fails the first test and gives MonthsAgo, while 0.5
            // or any negative value falls through to ThisWeek.
            if (d >= 61)
            {
            return Properties.Resources.Unknown;
            }
            else if (d >= 31)
            {
            return Properties.Resources.MonthsAgo;
            }
            else if (d >= 1)
            {
            return Properties.Resources.WeeksAgo;
            }
            else
            {
            return Properties.Resources.ThisWeek;
            }
        }

        return Properties.Resources.Unknown;
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        throw new NotImplementedException();
    }
}
