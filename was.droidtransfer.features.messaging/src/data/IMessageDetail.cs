/*
 * Describes one entry of a message thread: its participant, direction, local and UTC dates, bubble
 * color and content items, which can be added later and filtered by MessageContentType.
 */
using System;
using System.Collections.Generic;
using Windows.UI;

namespace was.droidtransfer.features.messaging.data {
  public interface IMessageDetail {
    long Id { get; }

    IMessageParticipant Participant { get; }

    MessageDirection Direction { get; }
    /// <summary>
    /// An entry may be a date separator or a status line instead of an ordinary message.
    /// </summary>
    bool IsDateSeparator { get; }
    bool IsStatusMessage { get; }

    IEnumerable<IMessageContent> Contents { get; }
    bool ContainsContent { get; }

    string MessageText { get; }

    DateTime Date { get; }
    DateTime DateUtc { get; }

    Color BubbleColor { get; }
    bool IsStandardMessage { get; }

    void AddMessageContent(IMessageContent content);
    bool HasContentOfType(MessageContentType contentType);
    IReadOnlyList<IMessageContent> GetContentOfType(MessageContentType contentType);
  }
}
