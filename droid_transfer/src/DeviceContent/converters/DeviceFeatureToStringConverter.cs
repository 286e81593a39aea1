/*
 * Binding converter that turns an EDeviceFunctionality into the title of its FeatureList entry,
 * wrapped in a resource format string if the parameter names one. Any value it cannot resolve
 * falls back to the ContentPlaceholder string.
 */
using Microsoft.UI.Xaml.Data;
using System;
using System.Linq;
using System.Text;
using was.droidtransfer.features;

namespace droid_transfer.DeviceContent.converters
{
    class DeviceFeatureToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            EDeviceFunctionality featureType;
            string defaultValue = Properties.Strings.ContentPlaceholder;

            if (value is EDeviceFunctionality)
            {
                featureType = (EDeviceFunctionality)value;
            }
            else
            {
                return defaultValue;
            }

            // If several entries share a type, the first one wins.
            var resultFeatureItem = FeatureListItems.FeatureList.FirstOrDefault(x => x.FeatureType == featureType);

            if (resultFeatureItem == null)
            {
                return defaultValue;
            }

            var formatKey = parameter as string;

            if (formatKey == null)
            {
                return resultFeatureItem.FeatureTitle ?? defaultValue;
            }

            // The resource is a composite format that gets the title as {0}, and a key with no
            // resource gives the bare title.
            var format = Properties.Strings.ResourceManager.GetString(formatKey);

            if (format == null)
            {
                return resultFeatureItem.FeatureTitle ?? defaultValue;
            }
            else
            {
                return string.Format(format, resultFeatureItem.FeatureTitle ?? defaultValue);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // Converts one way only, so binding back to the source throws.
            throw new NotSupportedException();
        }
    }
}
