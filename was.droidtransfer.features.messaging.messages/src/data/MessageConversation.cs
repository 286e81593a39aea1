using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

using was.android.communication.client;
using was.android.connect.common.messages;
using was.droidtransfer.features.messaging.data;

namespace was.droidtransfer.features.messaging.messages.data;

/// <summary>
/// A conversation (message thread) on the device with the participants matched to it.
/// </summary>
internal class MessageConversation : IMessageConversation
{
	private readonly Conversation _conversation;
	private readonly List<MessageParticipant> _participants;
	private readonly AndroidClient _androidClient;

	public event PropertyChangedEventHandler? PropertyChanged;

	public MessageConversation(Conversation conversation, MessageParticipant participant, AndroidClient androidClient)
		: this(conversation, [participant], androidClient)
	{
	}

	public MessageConversation(Conversation conversation, List<MessageParticipant> participants, AndroidClient androidClient)
	{
		_conversation = conversation;
		_participants = participants;
		_androidClient = androidClient;
	}

	/// <summary>
	/// The device's thread id; every request for the thread's messages names it.
	/// </summary>
	public long ThreadId
		=> _conversation.ThreadId ?? 0;

	public object Id
		=> ThreadId;

	/// <summary>
	/// The device's display name, else the participants' names, else the address.
	/// </summary>
	public string Title
	{
		get
		{
			if (!string.IsNullOrWhiteSpace(_conversation.DisplayName))
			{
				return _conversation.DisplayName;
			}

			var names = string.Join(", ", _participants.Select(participant => participant.Name).Where(name => !string.IsNullOrWhiteSpace(name)));
			return names.Length > 0 ? names : _conversation.Address ?? string.Empty;
		}
	}

	public IEnumerable<IMessageParticipant> Participants
		=> _participants;

	/// <summary>
	/// Orders conversations by their last change: the time of the latest message, in Unix
	/// milliseconds (0 with none), as the reader found it.
	/// </summary>
	public long LastUpdatedToken { get; internal set; }

	/// <summary>
	/// Whether the thread has messages in the date range the reader was last asked about, else at all.
	/// </summary>
	public bool HasContent { get; internal set; }

	/// <summary>
	/// True when a participant was matched to a contact on the device.
	/// </summary>
	public bool IsFromKnownParticiapnts
		=> _participants.Any(participant => participant.Id != 0);

	/// <summary>
	/// The first participant's contact picture.
	/// </summary>
	public byte[] PictureData
		=> _participants.Select(participant => participant.PictureData).FirstOrDefault(data => data is { Length: > 0 })!;

	public async Task RetrievePictureDataAsync()
	{
		foreach (var participant in _participants)
		{
			await participant.RequestPictureData(_androidClient);
		}

		PropertyChanged?.Invoke(this, new(nameof(PictureData)));
	}
}
