/*
 * Picks the horizontal alignment of a message in a conversation: status messages are centred, sent
 * messages go right and received messages go left.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using was.droidtransfer.features.messaging.data;
using System;

namespace was.droidtransfer.features.messaging.converters
{
    internal class MessageAlignmentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if(value is not IMessageDetail messageDetail)
            {
                // A value that is not an IMessageDetail falls back to left alignment, the same as
                // a received message.
                return HorizontalAlignment.Left;
            }
            else if(messageDetail.IsStatusMessage)
            {
                // IsStatusMessage is checked before Direction, so a status message is centred
                // whatever its direction.
                return HorizontalAlignment.Center;
            }

            var msgDir = messageDetail.Direction;
            // Any Direction other than Transmit or Receive is also centred.
            return msgDir switch
            {
                MessageDirection.Transmit => HorizontalAlignment.Right,
                MessageDirection.Receive => HorizontalAlignment.Left,
                _ => HorizontalAlignment.Center,
            };
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return null;
        }
    }
}
