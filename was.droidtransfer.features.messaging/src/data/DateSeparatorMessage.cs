using System;
using System.Collections.Generic;
using Windows.UI;

namespace was.droidtransfer.features.messaging.data
{
  /// <summary>
  /// Date separator will be shown between messages on different days.
  /// </summary>
  internal class DateSeparatorMessage : IMessageDetail
  {
    /// <summary>
    /// Short date text shown by the separator.
    /// </summary>
    private readonly string dateText;

    /// <summary>
    /// Construct a <see cref="DateSeparatorMessage"/>.
    /// </summary>
    /// <param name="date">Local date with which to create a date separator.</param>
    public DateSeparatorMessage(DateTime date)
    {
      // The text is formatted once, using the current culture at construction time, so a later
      // culture change does not update an existing separator.
      this.dateText = date.ToShortDateString();
      this.separatorDate = date;   
    }
    
    /// <inheritdoc />
    public long Id => -1;

    /// <inheritdoc />
    public IMessageParticipant Participant => null;

    /// <inheritdoc />
    public MessageDirection Direction => MessageDirection.Status;

    /// <inheritdoc />
    public bool IsDateSeparator => true;

    /// <inheritdoc />
    public bool IsStatusMessage => false;

    /// <inheritdoc />
    public IEnumerable<IMessageContent> Contents => null;

    /// <inheritdoc />
    public bool ContainsContent => false;

    /// <inheritdoc />
    public string MessageText => this.dateText;

    /// <inheritdoc />
    public DateTime Date
    {
      get
      {
        // An unset value stays DateTime.MinValue instead of being converted, because calling
        // ToLocalTime on MinValue could shift it into a different, non-minimum value.
        if (DateUtc != DateTime.MinValue)
        {
          // The value is read a second time here and reported in local time.
          return DateUtc.ToLocalTime();
        }

        return DateTime.MinValue;
      }
    }

    /// <summary>
    /// Date the separator was created with.
    /// </summary>
    private readonly DateTime separatorDate;

    public DateTime DateUtc => separatorDate;

    /// <inheritdoc />
    public Color BubbleColor => Microsoft.UI.Colors.Transparent;

    /// <inheritdoc />
    public bool IsStandardMessage => false;
    
    /// <inheritdoc />
    public void AddMessageContent(IMessageContent content)
    {
      // Separators never hold content, so every call throws rather than silently dropping the
      // item.
      throw new InvalidOperationException("Not allowed to add message content to date separators.");
    }

    /// <inheritdoc />
    public IReadOnlyList<IMessageContent> GetContentOfType(MessageContentType type)
    {
      // This returns null rather than an empty list, so callers must check for null before
      // iterating.
      return null;
    }

    /// <inheritdoc />
    public bool HasContentOfType(MessageContentType type)
    {
      return false;
    }
  }
}
