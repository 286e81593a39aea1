/*
 * Turns a bound sequence of messages into one flat sequence of their image contents. Messages
 * without image content are dropped. The rest are ordered by Date according to the static
 * MessagingSettingsPage.MessageSortOption, and each message's images are then concatenated in that
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml.Data;
using was.droidtransfer.features.messaging.data;

namespace was.droidtransfer.features.messaging.converters
{
    internal class MessageContentConverter : IValueConverter
    {
        public object Convert (object value, Type targetType, object parameter, string language)
        {
            var messages = value as IEnumerable<IMessageDetail>;

            // A value that is not a message sequence yields an empty sequence rather than null.
            if (messages == null)
            {
                return Enumerable.Empty<IMessageContent>();
            }
            
            messages = messages.Where( message => message.HasContentOfType( MessageContentType.Image ) );

            messages = MessagingSettingsPage.MessageSortOption == MessageSortOption.NewestToOldest
                ? messages.OrderBy( message => message.Date )
                : messages.OrderByDescending( message => message.Date );

            // The query is lazy. The sort direction is fixed when Convert runs, but filtering,
            // ordering and flattening happen only when the result is enumerated.
            return messages
                .SelectMany( message => message.GetContentOfType( MessageContentType.Image ) );
        }
        
        public object ConvertBack( object value, Type targetType, object parameter, string language )
        {
            throw new NotSupportedException();
        }
    }
}
