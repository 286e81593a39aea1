using System.Text.Json;
using System.Text.Json.Nodes;
using was.android.communication.client;
using was.android.connect.common;
using was.android.connect.common.contact;
using was.android.connect.common.messages;
using was.droidtransfer.features.data;
using was.droidtransfer.features.messaging.data;
using was.droidtransfer.features.messaging.export;
using was.droidtransfer.features.messaging.messages.data;
using was.std.android.contacts.services;
using Xunit;

namespace Tests.Messaging;

/// <summary>
/// Messaging (was.droidtransfer.features.messaging, was.droidtransfer.features.messaging.messages): the device's conversations read through MessagesReader, exported by
/// MessagingExportWorker, searched and date-filtered, against the stand-in phone.
/// </summary>
[Collection("StandInPhone")]
public class MessagingTests
{
    private static readonly DateTime Day1 = new(2024, 3, 1, 9, 0, 0, DateTimeKind.Utc);
    private static readonly byte[] Picture = [0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 4];

    private static long Ms(DateTime utc) => (long)(utc - DateTime.UnixEpoch).TotalMilliseconds;

    /// <summary>
    /// Two threads: Bob (a contact on the phone) with two texts a day apart and a picture message,
    /// and a shortcode sender with one text.
    /// </summary>
    private static async Task<(AndroidClient client, string folder)> StandInPhoneAsync()
    {
        var folder = Directory.CreateTempSubdirectory("phone006-").FullName;
        object[] threads =
        [
            new
            {
                ThreadId = 7L, Address = "+1 555 010 0199", DisplayName = "",
                Messages = new Message[]
                {
                    new() { MessageId = 1, Address = "+1 555 010 0199", Text = "Hello there", Date = Ms(Day1) },
                    new() { MessageId = 2, Text = "Hi Bob", Date = Ms(Day1.AddMinutes(5)), IsSentMessage = true },
                    new()
                    {
                        MessageId = 3, Address = "+1 555 010 0199", Date = Ms(Day1.AddDays(1)), IsMMS = true,
                        Parts = [new() { PartId = 31, ContentType = "application/smil" }, new() { PartId = 32, ContentType = "text/plain" }, new() { PartId = 33, ContentType = "image/jpeg" }]
                    },
                }
            },
            new
            {
                ThreadId = 9L, Address = "ALERTS", DisplayName = "ALERTS",
                Messages = new Message[] { new() { MessageId = 4, Address = "ALERTS", Text = "Your code is 1234", Date = Ms(Day1.AddDays(3)) } }
            },
        ];
        File.WriteAllText(Path.Combine(folder, "messages.json"), JsonSerializer.Serialize(threads));
        File.WriteAllText(Path.Combine(folder, "contacts.json"), JsonSerializer.Serialize(new List<ContactDetail>
        {
            new() { Id = 21, DisplayName = "Bob Stone", PhoneNumbers = [new ContactPhone { Number = "555-010-0199" }] }
        }));
        var parts = Directory.CreateDirectory(Path.Combine(folder, "messageparts")).FullName;
        File.WriteAllText(Path.Combine(parts, "31"), "<smil/>");
        File.WriteAllText(Path.Combine(parts, "32"), "Look at this view");
        File.WriteAllBytes(Path.Combine(parts, "33"), Picture);

        var client = await StandInPhone.ConnectAsync(folder);
        // As the main window does once connected.
        AndroidClient.SetHelperVersion((await client.SendAsync(new AndroidRequest("device.helperversion"))).responseObject as string);
        // The address book is read once per run; start from the phone's.
        await ContactsService.ClearContactsAsync();
        return (client, folder);
    }

    private static async Task<T> WithPhoneAsync<T>(Func<AndroidClient, string, Task<T>> test)
    {
        var (client, folder) = await StandInPhoneAsync();
        try
        {
            return await test(client, folder);
        }
        finally
        {
            client.Disconnect(true);
            await ContactsService.ClearContactsAsync();
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public Task ConversationsAreListedWithContactNamesAndReadWithTheirParts() => WithPhoneAsync<bool>(async (client, _) =>
    {
        var reader = new MessagesReader(client);

        var conversations = await reader.GetConversationsAsync();

        Assert.Equal(2, conversations.Count);
        var bob = conversations.Single(c => Equals(c.Id, 7L));
        // The blank display name is replaced by the matched contact's.
        Assert.Equal("Bob Stone", bob.Title);
        var participant = Assert.Single(bob.Participants);
        Assert.Equal(("Bob Stone", "555-010-0199"), (participant.Name, participant.Address));
        // A lettered address is a shortcode sender, never looked up.
        var alerts = conversations.Single(c => Equals(c.Id, 9L));
        Assert.Equal("ALERTS", alerts.Participants.Single().Name);
        // Conversations are ordered by their latest message, Bob's being his picture message.
        Assert.Equal([Ms(Day1.AddDays(3)), Ms(Day1.AddDays(1))], new[] { alerts, bob }.Select(c => c.LastUpdatedToken));

        var thread = await reader.GetMessageThreadAsync(new MessageConversationQuery(bob), CancellationToken.None);
        thread.SortMessages();

        // Oldest first, with a date separator before each day's first message.
        Assert.Equal([true, false, false, true, false], thread.Messages.Select(m => m.IsDateSeparator));
        var messages = thread.Messages.Where(m => !m.IsDateSeparator).ToList();
        Assert.Equal(["Hello there", "Hi Bob", null], messages.Select(m => m.MessageText));
        Assert.Equal([MessageDirection.Receive, MessageDirection.Transmit, MessageDirection.Receive], messages.Select(m => m.Direction));
        // A received message's participant is the conversation's, under the address it came from.
        Assert.Equal(("Bob Stone", "+1 555 010 0199"), (messages[0].Participant.Name, messages[0].Participant.Address));
        Assert.Null(messages[1].Participant);

        // The picture message: its layout part is dropped, its text and picture are read from the phone.
        var mms = messages[2];
        Assert.True(mms.IsStandardMessage);
        Assert.Equal([MessageContentType.Text, MessageContentType.Image], mms.Contents.Select(c => c.ContentType));
        Assert.Equal(Day1.AddDays(1), mms.DateUtc);
        Assert.Equal("Look at this view", await mms.GetContentOfType(MessageContentType.Text)[0].GetContentAsync(2));
        var image = mms.GetContentOfType(MessageContentType.Image)[0];
        Assert.Equal(Picture, await image.GetContentAsync(2));
        Assert.EndsWith(".jpg", image.FileName);
        return true;
    });

    private static async Task<(MessagingExportWorker worker, string[] files)> ExportAsync(AndroidClient client, string folder, MessagingExportFormat format)
    {
        var reader = new MessagesReader(client);
        var conversations = await reader.GetConversationsAsync();
        var destination = Directory.CreateDirectory(Path.Combine(folder, "export-" + format)).FullName;
        var worker = new MessagingExportWorker(conversations.Where(c => Equals(c.Id, 7L)));
        var options = new MessagingExportOptions(client) { Format = format, DirectoryPath = destination };

        await worker.ExportAsync(destination, reader, options);

        return (worker, Directory.GetFiles(destination));
    }

    [Fact]
    public Task ConversationIsExportedAsText() => WithPhoneAsync<bool>(async (client, folder) =>
    {
        var (worker, files) = await ExportAsync(client, folder, MessagingExportFormat.Text);

        // Written without a PDF converter: only a PDF export needs one.
        var file = Assert.Single(files);
        Assert.Equal("555-010-0199.txt", Path.GetFileName(file));
        Assert.Equal((1, 0), (worker.SuccessCount, worker.FailureCount));
        var lines = File.ReadAllLines(file);
        Assert.Contains("Bob Stone [555-010-0199]", lines[0]);
        // Each message: the sender's name, then its text or its parts.
        var body = lines.SkipWhile(l => l != "Bob Stone").ToList();
        Assert.Equal(["Bob Stone", "Hello there", ""], body.Take(3));
        // Each day opens with its date between two separator lines.
        var firstMessage = Array.IndexOf(lines, "Bob Stone");
        Assert.Equal(lines[firstMessage - 4], lines[firstMessage - 2]);
        Assert.DoesNotMatch("[A-Za-z]", lines[firstMessage - 2]);
        Assert.Contains("Hi Bob", body);
        Assert.True(body.IndexOf("Hi Bob") < body.IndexOf("Look at this view"));
        Assert.Contains("Messaging export image content", body);
        return true;
    });

    [Fact]
    public Task ConversationIsExportedAsStandardCsv() => WithPhoneAsync<bool>(async (client, folder) =>
    {
        var (worker, files) = await ExportAsync(client, folder, MessagingExportFormat.StandardCSV);

        var file = Assert.Single(files);
        Assert.Equal("Bob Stone.csv", Path.GetFileName(file));
        Assert.Equal(0, worker.FailureCount);
        var rows = File.ReadAllLines(file).Select(l => l.Split('\t')).ToList();
        Assert.Equal(8, rows[0].Length);
        // One tab-separated row per message, oldest first: id, type, date, direction, name, address, text, media;
        // then the trial notice, in rows as wide.
        var messageRows = rows.Skip(1).TakeWhile(r => r[0] != "").ToList();
        Assert.Equal(["1", "2", "3"], messageRows.Select(r => r[0]));
        Assert.All(rows, r => Assert.Equal(8, r.Length));
        Assert.Equal(["\"Bob Stone\"", "\"+1 555 010 0199\"", "\"Hello there\"", ""], messageRows[0][4..]);
        // A sent message carries no participant; its name and address come from the sender details.
        Assert.Equal(["", "", "\"Hi Bob\""], messageRows[1][4..7]);
        Assert.NotEqual(messageRows[0][3], messageRows[1][3]);
        // The picture message: its text part as the text, its picture counted in the media column.
        Assert.Equal(["\"Look at this view\"", "\"Export image count single 0 1\""], messageRows[2][6..]);
        return true;
    });

    [Fact]
    public Task ConversationsAreSearchedAndDateFiltered() => WithPhoneAsync<bool>(async (client, folder) =>
    {
        var reader = new MessagesReader(client);
        var conversations = await reader.GetConversationsAsync();
        var bob = conversations.Single(c => Equals(c.Id, 7L));
        var alerts = conversations.Single(c => Equals(c.Id, 9L));

        // A term found only in a picture message's text part.
        Assert.True(await reader.ConversationHasMessagesAsync(new MessageConversationQuery(bob, searchTerm: "VIEW")));
        Assert.False(await reader.ConversationHasMessagesAsync(new MessageConversationQuery(alerts, searchTerm: "view")));
        var matching = await reader.GetMessageThreadAsync(new MessageConversationQuery(bob, searchTerm: "view"), CancellationToken.None);
        Assert.Equal([3L], matching.Messages.Select(m => m.Id));
        Assert.Equal("view", matching.SearchTerm);
        // A picture message whose own text matches too is listed once.
        var stored = JsonNode.Parse(File.ReadAllText(Path.Combine(folder, "messages.json")))!;
        stored[0]!["Messages"]![2]!["Text"] = "A view";
        File.WriteAllText(Path.Combine(folder, "messages.json"), stored.ToJsonString());
        matching = await reader.GetMessageThreadAsync(new MessageConversationQuery(bob, searchTerm: "view"), CancellationToken.None);
        Assert.Equal([3L], matching.Messages.Select(m => m.Id));

        // A date range alone: only conversations with a message inside it; a reversed range is swapped.
        var secondDay = new DateFilterOptions(Day1.AddDays(2), Day1.AddHours(12));
        Assert.True(await reader.ConversationHasMessagesAsync(new MessageConversationQuery(bob, secondDay)));
        Assert.False(await reader.ConversationHasMessagesAsync(new MessageConversationQuery(alerts, secondDay)));
        // Each keeps what was found, so a conversation empty in the range can be hidden.
        Assert.Equal((true, false), (bob.HasContent, alerts.HasContent));
        var inRange = await reader.GetMessageThreadAsync(new MessageConversationQuery(bob, secondDay), CancellationToken.None);
        Assert.Equal([3L], inRange.Messages.Select(m => m.Id));
        return true;
    });
}
