using System;
using was.droidtransfer.features.messaging.converters;
using was.droidtransfer.features.messaging.data;

namespace was.droidtransfer.features.messaging.converters
{
    sealed class MessageDateLabelConverter : Microsoft.UI.Xaml.Data.IValueConverter
    {
        /// <summary>
        /// Builds the full label for a message: an optional failed-notify prefix, then date and
        /// time, plus the sender for received messages or the owner label for others.
        /// </summary>
        public static string BuildDateLabel(IMessageDetail message)
        {
            string prefix = message.HasNotifyError() ? "(Failed to notify) " : "";

            switch (message.Direction())
            {
                case MessageDirection.Receive:
                    var participant = message.Participant();

                    // With no participant, the label falls back to date and time only.
                    if (participant is null)
                    {
                        return $"{prefix}{string.Format(Wz.Label_0094 /* "{0} at {1}" */, message.Timestamp().ToShortDateString(), message.Timestamp().ToShortTimeString())}";
                    }

                    // Prefers the display name, appending the contact name when the setting allows
                    // it and the two differ; with no display name, the contact name alone is used,
                    // else null.
                    var displayName = !string.IsNullOrWhiteSpace(participant.DisplayName()) ? (!Android_Composite.ConnectionParameters.ShowContactDetailsWhenAvailable() || string.IsNullOrWhiteSpace(participant.ContactMetadata().Name()) || participant.DisplayName() == participant.ContactMetadata().Name()) ? participant.DisplayName() : participant.DisplayName() + Wz.Literal_0070 + participant.ContactMetadata().Name() + Wz.Literal_0039 : (!string.IsNullOrWhiteSpace(participant.ContactMetadata().Name())) ? participant.ContactMetadata().Name() : null;

                    if (displayName is null)
                    {
                        return $"{prefix}{string.Format(Wz.Label_0094 /* "{0} at {1}" */, message.Timestamp().ToShortDateString(), message.Timestamp().ToShortTimeString())}";
                    }

                    return $"{prefix}{string.Format(Wz.Template_0113 /* "{0} at {1} from {2}" */, message.Timestamp().ToShortDateString(), message.Timestamp().ToShortTimeString(), displayName)}";
                // Transmit, status and any other direction all use the owner-side format.
                default:
                    var label = ParticipantLabels.OwnerLabel();

                    if (label != null)
                    {
                        return $"{prefix}{label}{StringResources.LookupString(14655)}{string.Format(Wz.Label_0091, message.Timestamp().ToShortDateString(), message.Timestamp().ToShortTimeString())}";
                    }

                    return $"{prefix}{string.Format(Wz.Label_0091, message.Timestamp().ToShortDateString(), message.Timestamp().ToShortTimeString())}";
            }
        }

        /// <summary>
        /// The binding shows relative time rather than the full label; status messages get no date
        /// at all.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is IMessageDetail message)
            {
                if (message.Direction() == MessageDirection.Status)
                {
                    return null;
                }

                return message.GetRelativeTime();
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return null;
        }
    }
}
