using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using was.droidtransfer.features.messaging.converters;
using was.droidtransfer.features.messaging.data;

namespace was.droidtransfer.features.messaging.converters
{
    /// <summary>
    /// Visible when the bound collection holds at least one image message; a null or non-collection
    /// value counts as no image.
    /// </summary>
    sealed class ImageFilterVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            /*
             * Value is always expected to be a collection, as we aren't in the business of multiple templates/converters
             */
            var valueAsCollection = value as IEnumerable<IMessageDetail>;

            var found = valueAsCollection != null && valueAsCollection.Any(g => g.HasContentOfType(MessageContentType.Image));

            /*
             * Check to see if we need to reverse the logic
             */
            if (parameter is string textParam)
            {
                if (textParam.Equals("invert", StringComparison.OrdinalIgnoreCase))
                {
                    found = !found;
                }
            }

            return found ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
