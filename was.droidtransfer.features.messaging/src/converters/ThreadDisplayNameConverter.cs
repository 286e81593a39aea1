/*
 * Builds a thread's display title by tagging each conversation participant with the addresses that
 * actually occur in the thread's messages. Convert passes MessageThread values to
 * GetThreadDisplayName. That method collects normalized sender numbers, matches each participant's
 * colon-separated addresses against them with ContactsService.NumberStringsAreEqual, and joins the
 * results with ": ". The built name is used only if it still contains the conversation title.
 * Otherwise the plain title is returned.
 */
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
            var conversation = thread.Conversation;
            
            // With no participants there is nothing to tag, so the stored title is returned.
            if ( !conversation.Participants.Any() )
            {
                return conversation.Title;
            }
            
            // Messages without a participant add an empty string. Duplicates are removed both
            // before and after normalization, so different spellings of the same number collapse
            // into one.
            var numbers = thread
                .Messages
                .Select( message => message.Participant?.Address ?? string.Empty )
                .Distinct()
                .Select( number => ContactsService.NormalizeNumberString( number ) )
                .Distinct()
                .ToList();

            // This can only happen when the thread has no messages, because every message adds one
            // entry.
            if ( numbers.Count == 0 )
            {
                return conversation.Title;
            }

            var displayName = string.Join( ": ", conversation.Participants.Select( participant =>
            {
                // A participant with no address, or whose address equals its name, is shown by
                // name alone.
                if ( participant.Address == null || participant.Address == participant.Name )
                {
                    return participant.Name;
                }

                // An address such as a:b is split into the candidates a and b. Each candidate
                // equal to some collected number is kept, so two matches give Name [a, b].
                var matches = participant.Address.Split( ':', StringSplitOptions.RemoveEmptyEntries ).Where( candidate =>
                        numbers.Any( number => ContactsService.NumberStringsAreEqual( candidate, number ) ) )
                    .ToList();

                switch ( matches.Count )
                {
                    case 0:
                        return participant.Name;
                    case 1:
                        return participant.Name + " [" + matches[0] + "]";
                    default:
                        return participant.Name + " [" + string.Join( ", ", matches ) + "]";
                }
            } ) );

            // The check ignores case. For example, with the title Alice and the built name Bob
            // [x], the title Alice is returned.
            if ( !displayName.Contains( conversation.Title, StringComparison.OrdinalIgnoreCase ) )
            {
                displayName = conversation.Title;
            }

            return displayName;
        }

        public object Convert ( object value, Type targetType, object parameter, string language )
        {
            var thread = value as MessageThread;

            // Values that are not a MessageThread display as an empty string.
            return thread != null ? GetThreadDisplayName( thread ) : string.Empty;
        }

        public object ConvertBack ( object value, Type targetType, object parameter, string language ) {
            throw new NotSupportedException();
        }
    }
}
