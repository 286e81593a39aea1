/*
 * Drives the clipboard feature against StandInPhone, which answers from JSON files in a temporary
 * folder. Each phone test writes those files, connects, records the helper version the phone
 * reports, runs, then disconnects and deletes the folder. History loading goes through
 * ClipboardFeaturePage.LoadClipboardAsync into one ClipboardDataCollection. Saving goes through
 * ClipboardExportWorker, one entry per file. The CF_HTML round trip and the helper-version gate
 * are checked through the page's static helpers. AndroidClient's helper version is static, so each
 * phone test sets it afresh from its own device.json.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using was.android.communication.client;
using was.android.connect.common;
using was.android.connect.common.clipboard;
using was.droidtransfer.features.clipboard;
using was.droidtransfer.features.clipboard.data;
using was.droidtransfer.features.clipboard.export;
using Xunit;

namespace Tests.Clipboard;

/// <summary>
/// Clipboard (was.droidtransfer.features.clipboard): the phone's clipboard history loaded as ClipboardFeaturePage loads it, entries
/// saved by ClipboardExportWorker, the CF_HTML text for the PC clipboard, and the helper-version gate.
/// </summary>
[Collection("StandInPhone")]
public class ClipboardTests
{
    /// <summary>
    /// The enum converter writes ClipboardDataType by name in clipboard.json.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new() { Converters = { new JsonStringEnumConverter() } };

    /// <summary>
    /// Each call overwrites clipboard.json, so the phone reports only the latest entry, while the
    /// history builds up on the PC side.
    /// </summary>
    private static void SetPhoneClipboard(string folder, ClipboardDataType type, string text, string value) =>
        File.WriteAllText(Path.Combine(folder, "clipboard.json"),
            JsonSerializer.Serialize(new ClipboardData { DataType = type, Text = text, Value = value, DateTime = DateTime.Now }, Json));

    private static async Task WithPhoneAsync(Func<AndroidClient, string, Task> test, string? helperVersion = null)
    {
        var folder = Directory.CreateTempSubdirectory("phone005-").FullName;
        // When no version is given, no device.json is written and the phone answers with its
        // default.
        if (helperVersion != null)
            File.WriteAllText(Path.Combine(folder, "device.json"), JsonSerializer.Serialize(new { HelperVersion = helperVersion }));
        var client = await StandInPhone.ConnectAsync(folder);
        try
        {
            // As the main window does once connected.
            AndroidClient.SetHelperVersion((await client.SendAsync(new AndroidRequest("device.helperversion"))).responseObject as string);
            await test(client, folder);
        }
        finally
        {
            client.Disconnect(true);
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public Task HistoryIsLoadedWithTextHtmlAndUrlEntries() => WithPhoneAsync(async (client, folder) =>
    {
        var history = new ClipboardDataCollection();
        SetPhoneClipboard(folder, ClipboardDataType.Text, "Buy milk", "Buy milk");
        // Each load adds the phone's current entry to the same collection, moving earlier ones
        // into history.
        Assert.True(await ClipboardFeaturePage.LoadClipboardAsync(client, history));
        SetPhoneClipboard(folder, ClipboardDataType.Html, "Bold", "<b>Bold</b>");
        Assert.True(await ClipboardFeaturePage.LoadClipboardAsync(client, history));
        SetPhoneClipboard(folder, ClipboardDataType.Url, "https://example.org/", "https://example.org/");
        Assert.True(await ClipboardFeaturePage.LoadClipboardAsync(client, history));
        // An update that brings the same entry again adds nothing.
        Assert.True(await ClipboardFeaturePage.LoadClipboardAsync(client, history));
        // Three distinct entries: the fourth load, repeating the URL, was not counted.
        Assert.Equal(3, history.DataCount);

        var groups = history.ToList();
        // The newest entry (the URL) is alone in Current, and History lists the older ones newest
        // first.
        Assert.Equal(ClipboardDataGroupType.Current, groups[0].Key);
        Assert.Equal("https://example.org/", Assert.Single(groups[0]).Value);
        Assert.Equal(ClipboardDataGroupType.History, groups[1].Key);
        Assert.Equal(new object[] { "<b>Bold</b>", "Buy milk" }, groups[1].Select(d => d.Value));
    });

    [Fact]
    public async Task EntriesAreSavedToFilesAndReadBack()
    {
        var folder = Directory.CreateTempSubdirectory("clipboard005-").FullName;
        try
        {
            var text = new ClipboardData { DataType = ClipboardDataType.Text, Text = "Buy milk", Value = "Buy milk" };
            var url = new ClipboardData { DataType = ClipboardDataType.Url, Text = "Example", Value = "https://example.org/" };
            var html = new ClipboardData { DataType = ClipboardDataType.Html, Text = "Bold", Value = "<b>Bold</b>" };
            foreach (var item in new[] { text, url, html })
            {
                // One entry is saved to the file the page's save picker names, with the worker's extension.
                var worker = new ClipboardExportWorker([item]);
                // The extension comes from the entry's type: .txt for text, .URL for a link, .html
                // for HTML.
                await worker.ExportAsync(Path.Combine(folder, "entry" + ClipboardExportWorker.GetClipboardFileExtension(item)));
                Assert.Equal(1, worker.SuccessCount);
            }

            Assert.Equal("Buy milk", File.ReadAllText(Path.Combine(folder, "entry.txt")));
            // The link is saved as an InternetShortcut section with LF line ends, not CRLF.
            Assert.Equal("[InternetShortcut]\nhttps://example.org/\n", File.ReadAllText(Path.Combine(folder, "entry.URL")));
            Assert.Equal("<b>Bold</b>", File.ReadAllText(Path.Combine(folder, "entry.html")));
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void CfHtmlOffsetsFrameTheHtmlEntry()
    {
        // The accented letters and the check mark take more than one UTF-8 byte each, so byte
        // offsets and char indexes part ways after them.
        const string html = "<p>Café <b>déjà vu</b> ✓</p>";

        var cfHtml = ClipboardFeaturePage.GetCFHTMLData(html);

        // The offsets count UTF-8 bytes.
        int Offset(string name) => int.Parse(cfHtml.Split("\r\n").Single(l => l.StartsWith(name + ":"))[(name.Length + 1)..]);
        // The header lines are ASCII, so the StartHTML byte offset can also index the string up to
        // the fragment.
        Assert.StartsWith("<!--StartFragment-->", cfHtml[Offset("StartHTML")..]);
        // EndHTML is the byte length of the whole CF_HTML text, including the multi-byte
        // characters.
        Assert.Equal(System.Text.Encoding.UTF8.GetByteCount(cfHtml), Offset("EndHTML"));
        // The page reads the fragment back the way it reads the PC clipboard's CF_HTML.
        Assert.Equal(html, ClipboardFeaturePage.GetHtmlFragment(cfHtml));
    }

    [Fact]
    public Task AnOlderHelperVersionIsRefused() => WithPhoneAsync((_, _) =>
    {
        // The string "3.04" from device.json is parsed to the number the gate compares.
        Assert.Equal(3.04, AndroidClient.HelperVersion);
        // A helper at this version is refused by the clipboard page.
        Assert.False(ClipboardFeaturePage.IsClipboardSupportedByHelper());
        return Task.CompletedTask;
    }, helperVersion: "3.04");
}
