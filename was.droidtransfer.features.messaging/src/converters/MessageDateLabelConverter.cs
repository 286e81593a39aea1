using System;
using was.droidtransfer.features.messaging.converters;
using was.droidtransfer.features.messaging.data;

namespace was.droidtransfer.features.messaging.converters
{
    sealed class MessageDateLabelConverter : Microsoft.UI.Xaml.Data.IValueConverter
    {
        /// <summary>
        /// Builds the full label for a message: date and time, plus the sender for received
        /// messages or the owner label for others.
        /// </summary>
        public static string BuildDateLabel(IMessageDetail message)
        {
            switch (message.Direction)
            {
                case MessageDirection.Receive:
                    var participant = message.Participant;

                    // With no participant, the label falls back to date and time only.
                    if (participant is null)
                    {
                        return $"{string.Format(DateLabelFormats.DateAtTime /* "{0} at {1}" */, message.Date.ToShortDateString(), message.Date.ToShortTimeString())}";
                    }

                    // Prefers the display name, appending the contact name when the setting allows
                    // it and the two differ; with no display name, the contact name alone is used,
                    // else null.
                    var displayName = !string.IsNullOrWhiteSpace(participant.Name) ? (!MessagingSettingsPage.ShowContactAddress || string.IsNullOrWhiteSpace(participant.Address) || participant.Name == participant.Address) ? participant.Name : participant.Name + DateLabelFormats.AddressOpening + participant.Address + DateLabelFormats.AddressClosing : (!string.IsNullOrWhiteSpace(participant.Address)) ? participant.Address : null;

                    if (displayName is null)
                    {
                        return $"{string.Format(DateLabelFormats.DateAtTime /* "{0} at {1}" */, message.Date.ToShortDateString(), message.Date.ToShortTimeString())}";
                    }

                    return $"{string.Format(DateLabelFormats.DateAtTimeFromSender /* "{0} at {1} from {2}" */, message.Date.ToShortDateString(), message.Date.ToShortTimeString(), displayName)}";
                // Transmit, status and any other direction all use the owner-side format.
                default:
                    var label = MessagingSettingsPage.CustomDetailStringForSentMessages;

                    if (label != null)
                    {
                        return $"{label}{StringResources.GetString(14655)}{string.Format(DateLabelFormats.SentDateAtTime, message.Date.ToShortDateString(), message.Date.ToShortTimeString())}";
                    }

                    return $"{string.Format(DateLabelFormats.SentDateAtTime, message.Date.ToShortDateString(), message.Date.ToShortTimeString())}";
            }
        }

        /// <summary>
        /// The binding shows the time of day (the day separators show the date) rather than the full
        /// label; status messages get no date at all.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is IMessageDetail message)
            {
                if (message.Direction == MessageDirection.Status)
                {
                    return null;
                }

                return message.Date.ToShortTimeString();
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return null;
        }
    }

    /// <summary>
    /// The label formats and separators the date label is built from. The values of DateAtTime and
    /// DateAtTimeFromSender stand beside their uses; the other three are placeholders.
    /// </summary>
    internal static class DateLabelFormats
    {
        internal const string DateAtTime = "{0} at {1}";
        internal const string DateAtTimeFromSender = "{0} at {1} from {2}";
        internal const string SentDateAtTime = "{0} at {1}";
        internal const string AddressOpening = " (";
        internal const string AddressClosing = ")";
    }
}
