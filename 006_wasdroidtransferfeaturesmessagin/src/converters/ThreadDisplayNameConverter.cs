using System;
using System.Linq;
using was.droidtransfer.features.messaging.data;
using was.std.android.contacts.services;

namespace was.droidtransfer.features.messaging.converters
{
    internal class ThreadDisplayNameConverter : Microsoft.UI.Xaml.Data.IValueConverter
    {
        public static string GetThreadDisplayName (MessageThread thread )
        {
            var conversation = thread.ThreadConversation();
            
            if ( !Preferences.GetShowSmsContactName() || !conversation.ContactParticipants().Any() )
            {
                return conversation.SimpleRecipientString();
            }
            
            var numbers = thread
                .OfType<IMessageDetail>()
                .Select( message => message.Originator()?.Contact() ?? string.Empty )
                .Distinct()
                .Select( number => ContactsService.NormalizeNumberString( number ) )
                .Distinct()
                .ToList();

            if ( numbers.Count == 0 )
            {
                return conversation.SimpleRecipientString();
            }

            var displayName = string.Join( ": ", conversation.ContactParticipants().Select( participant =>
            {
                if ( participant.Contact() == null || participant.Contact() == participant.SimpleAddress() )
                {
                    return participant.SimpleAddress();
                }

                var matches = participant.Contact().Split( ':', StringSplitOptions.RemoveEmptyEntries ).Where( candidate =>
                        numbers.Any( number => ContactsService.NumberStringsAreEqual( candidate, number ) ) )
                    .ToList();

                switch ( matches.Count )
                {
                    case 0:
                        return participant.SimpleAddress();
                    case 1:
                        return participant.SimpleAddress() + " [" + matches[0] + "]";
                    default:
                        return participant.SimpleAddress() + " [" + string.Join( ", ", matches ) + "]";
                }
            } ) );

            if ( !displayName.Contains( conversation.SimpleRecipientString(), StringComparison.OrdinalIgnoreCase ) )
            {
                displayName = conversation.SimpleRecipientString();
            }

            return displayName;
        }

        public object Convert ( object value, Type targetType, object parameter, string language )
        {
            var thread = value as MessageThread;

            return thread != null ? thread.ToRecipientString() : string.Empty;
        }

        public object ConvertBack ( object value, Type targetType, object parameter, string language ) {
            throw new NotSupportedException();
        }
    }
}
