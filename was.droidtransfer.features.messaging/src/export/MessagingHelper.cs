using System.Linq;
using was.droidtransfer.features.messaging.data;

namespace was.droidtransfer.features.messaging.export;

/// <summary>
/// Looks up who a text export is about and who wrote each message.
/// </summary>
internal static class MessagingHelper
{
    /// <summary>
    /// The thread's first participant; its address names the exported file.
    /// </summary>
    public static IMessageParticipant? GetDefaultConversation(MessageThread thread)
        => thread.Conversation?.Participants.FirstOrDefault();

    /// <summary>
    /// The sender's name. A sent message carries no participant and reads as the owner's label.
    /// </summary>
    public static string GetNameOrDefault(IMessageDetail message)
        => message.Participant?.Name ?? Resources.messaging_exporter_me;
}
