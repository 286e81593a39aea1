/*
 * Turns a DateFilterOptions value into the short text shown for an active date filter, using the
 * current culture's short date format and localized templates from Messages. A start date, an end
 * date, both or neither may be set. A value that is not a DateFilterOptions, or any exception
 * while formatting, gives an empty string.
 */
using Microsoft.UI.Xaml.Data;
using was.droidtransfer.features.data;
using was.droidtransfer.features.utilities;
using System;
using Windows.ApplicationModel.Resources;

namespace was.droidtransfer.features.messaging.converters
{
    internal class DateFilterToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is not DateFilterOptions filterOptions)
            {
                return string.Empty;
            }
            try
            {
                if (filterOptions.StartDate.HasValue)
                {
                    DateTime startDate = filterOptions.StartDate.GetValueOrDefault();
                    // With both dates set, the start and end fill FromToFilterString as arguments
                    // 0 and 1. With only a start date, the bare start date is returned without any
                    // template.
                    string dateStr = filterOptions.EndDate.HasValue
                        ? string.Format(Messages.FromToFilterString, startDate.ToShortDateString(), filterOptions.EndDate.GetValueOrDefault().ToShortDateString())
                        : startDate.ToShortDateString();

                    return dateStr;
                }
                else if (filterOptions.EndDate.HasValue)
                {
                    DateTime endDate = filterOptions.EndDate.GetValueOrDefault();
                    // Only an end date is set, so it fills the single argument of
                    // UntilFilterString.
                    return string.Format(Messages.UntilFilterString, endDate.ToShortDateString());
                }
                return string.Empty;
            }
            catch (Exception)
            {
                // Any exception is turned into an empty string here, including a FormatException
                // from a template whose placeholders do not match the arguments.
                return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return null;
        }
    }
}
