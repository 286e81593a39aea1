/*
 * Builds a display-ready view of one Message: it turns the epoch-millisecond date into a UTC
 * DateTime, maps the sent flag to a direction and bubble color, and groups the message parts by
 * content type. Contents flattens those groups back into one sequence ordered by each item's
 * Index. AddMessageContent can attach more content after construction.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using Windows.UI;

using was.android.connect.common.messages;
using was.droidtransfer.features.messaging.data;

namespace was.droidtransfer.features.messaging.messages.data;

internal class MessageDetail : IMessageDetail
{
	/// <summary>
	/// Upper bound for Message.Date in milliseconds; anything above it would overflow DateTime, so
	/// the constructor falls back to default instead.
	/// </summary>
	private static readonly double _maxDateMilliseconds = (DateTime.MaxValue - DateTime.UnixEpoch).TotalMilliseconds;
	private static readonly Color _receivedColor = Color.FromArgb(255, 229, 228, 228);
	private static readonly Color _sentColor = Color.FromArgb(255, 191, 243, 67);

	private Dictionary<MessageContentType, List<IMessageContent>>? _contents;

	public long Id { get; }

	public IMessageParticipant? Participant { get; set; }

	public MessageDirection Direction { get; }

	public bool IsDateSeparator
		=> false;

	public bool IsStatusMessage
		=> false;

	public DateTime Date
		=> (DateUtc == default) ? DateUtc : DateUtc.ToLocalTime();

	public DateTime DateUtc { get; }

	public Color BubbleColor
		=> (Direction == MessageDirection.Transmit) ? _sentColor : _receivedColor;

	public bool IsStandardMessage { get; }

	public IEnumerable<IMessageContent>? Contents
		=> _contents?.SelectMany(x => x.Value)
				?.OrderBy(c => c.Index);
	public bool ContainsContent
		=> _contents != null && _contents.Count > 0;

	public string? MessageText { get; }

	public MessageDetail(Message message, IMessageParticipant? participant = default)
	{
		Id = message.MessageId;
		// For example, Date 1000 gives UnixEpoch plus one second, while 0, a negative value or one
		// past the bound gives default.
		DateUtc = (0 < message.Date && message.Date <= _maxDateMilliseconds) ? DateTime.UnixEpoch.AddMilliseconds(message.Date) : default;
		Direction = (message.IsSentMessage) ? MessageDirection.Transmit : MessageDirection.Receive;
		MessageText = message.Text;
		Participant = participant;
		IsStandardMessage = message.IsMMS;

		if (message.Parts != null && message.Parts.Count > 0)
		{
			_contents = [];
			foreach (Part part in message.Parts)
			{
				// Each part gets the message's UTC time; parts of no known type are dropped and
				// never reach the grouped contents.
				MessageContent messageContent = new(part, DateUtc);
				if (messageContent.ContentType != MessageContentType.None)
				{
					if (!_contents.ContainsKey(messageContent.ContentType))
					{
						_contents[messageContent.ContentType] = [];
					}
					_contents[messageContent.ContentType].Add(messageContent);
				}
			}

			// Null means "no content", so ContainsContent and Contents agree when every part was
			// of no known type.
			if (_contents.Count == 0)
			{
				_contents = null;
			}
		}
	}

	/// <summary>
	/// Unlike the constructor, this does not skip content of type None; the dictionary and the
	/// type's list are created on first use.
	/// </summary>
	public void AddMessageContent(IMessageContent content)
	{
		if (_contents == null)
		{
			_contents = [];
		}
		if (!_contents.ContainsKey(content.ContentType))
		{
			_contents[content.ContentType] = [];
		}
		_contents[content.ContentType].Add(content);
	}

	/// <summary>
	/// Returns a read-only wrapper over the stored list, or null when that type was never added.
	/// </summary>
	public IReadOnlyList<IMessageContent>? GetContentOfType(MessageContentType contentType)
		=> (_contents?.ContainsKey(contentType) == true) ? _contents[contentType].AsReadOnly() : null;


	public bool HasContentOfType(MessageContentType contentType)
		=> _contents?.ContainsKey(contentType) ?? false;
}
