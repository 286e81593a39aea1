/*
 * Maps a message direction to a text alignment for XAML bindings: received messages align left,
 * transmitted ones right, and everything else centres.
 */
using System;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;

using was.droidtransfer.features.messaging.converters;
using was.droidtransfer.features.messaging.data;

namespace was.droidtransfer.features.messaging.converters
{
    sealed class DirectionTextAlignmentConverter : IValueConverter
    {
        /// <summary>
        /// Any other direction, such as Status, and any null or non-direction value fall through to
        /// Center, so the binding always gets an alignment.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            /*
             * Direction of conversation?
             */
            return value is MessageDirection messageDirection ? messageDirection == MessageDirection.Receive ? TextAlignment.Left : messageDirection == MessageDirection.Transmit ? TextAlignment.Right : TextAlignment.Center : TextAlignment.Center;

        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
