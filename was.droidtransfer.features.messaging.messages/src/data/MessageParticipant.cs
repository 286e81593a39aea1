/*
 * Represents a conversation participant as a name plus a set of addresses, optionally backed by a
 * vCard that supplies the contact id, phone numbers and picture. Name falls back to the first
 * address and then to a localized unknown label. The From factories copy a participant with a
 * replacement name or address. RequestPictureData fetches the vCard picture only when it has not
 * been loaded yet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using was.android.communication.client;
using was.droidtransfer.features.messaging.data;
using was.droidtransfer.features.messaging.messages.Properties;
using was.std.android.contacts.data;

namespace was.droidtransfer.features.messaging.messages.data;

internal class MessageParticipant(string name) : IMessageParticipant
{
	private readonly string _name = name;
	/// <summary>
	/// Stays empty only when the primary constructor is used alone; the other constructors replace
	/// it.
	/// </summary>
	private readonly string[] _addresses = [];
	private VCardContent? _vCardContent;

	public long Id { get; }

	public string Name
	{ 
		// For example, an empty name with addresses ["555"] yields "555", and with no usable
		// address yields Strings.Unknown.
		get
		{
			if (string.IsNullOrEmpty(_name))
			{
				if (_addresses.Length == 0 || string.IsNullOrWhiteSpace(_addresses[0]))
				{
					return Strings.Unknown;
				}
				else
				{
					return _addresses[0];
				}
			}
			else
			{
				return _name;
			}
		}
	}

	/// <summary>
	/// Two numbers "a" and "b" give "a:b"; no addresses give an empty string.
	/// </summary>
	public string Address
		=> string.Join(":", _addresses);

	public byte[]? PictureData
		=> _vCardContent?.PictureData;


	public MessageParticipant(string name, string address)
		: this(name)
	{
		_addresses = [address];
	}

	public MessageParticipant(string name, string address, VCardContent vCardContent)
		: this(name)
	{
		_addresses = [address];
		_vCardContent = vCardContent;
	}

	public MessageParticipant(VCardContent vCardContent)
		: this(vCardContent.DisplayName)
	{
		Id = vCardContent.ContactId;
		_addresses = _extractAddresses(vCardContent);
		_vCardContent = vCardContent;
	}

	private static string[] _extractAddresses(VCardContent vCardContent)
	{
		// The set drops duplicate numbers, and blank ones are skipped below.
		HashSet<string> addresses = [];

		if (vCardContent.Tel != null)
		{
			foreach (TelDefinition def in vCardContent.Tel)
			{
				if (!string.IsNullOrWhiteSpace(def.TelephoneNumber))
				{
					addresses.Add(def.TelephoneNumber);
				}
			}
		}

		return [.. addresses];
	}

	/// <summary>
	/// The copy keeps no vCard, so its Id is 0 and PictureData is null.
	/// </summary>
	public static MessageParticipant From(IMessageParticipant existing, string address)
		=> new(existing.Name, string.IsNullOrWhiteSpace(address) ? existing.Address : address);

	/// <summary>
	/// When address is blank, the joined Address string of the existing participant becomes the
	/// copy's single address.
	/// </summary>
	public static MessageParticipant From(MessageParticipant existing, string? name = null, string? address = null)
		=> new(string.IsNullOrWhiteSpace(name) ? existing.Name : name, string.IsNullOrWhiteSpace(address) ? existing.Address : address, existing._vCardContent!);

	/// <summary>
	/// Does nothing without a vCard or when a picture is already present, so repeated calls make at
	/// most one fetch once data arrives.
	/// </summary>
	public async Task RequestPictureData(AndroidClient androidClient)
	{
		if (_vCardContent == null)
		{
			return;
		}

		if (_vCardContent.PictureData != null)
		{
			return;
		}

		await _vCardContent.RetrievePictureAsync(androidClient);
	}
}
