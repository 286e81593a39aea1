/*
 * Converts a local HTML file to PDF by loading it into the hosted WebView2 and printing it once
 * DOMContentLoaded fires. SaveAsPdfAsync runs on a pool thread: it stores the options under the
 * page's URI, navigates on the UI thread, and blocks on the static conversionDone event.
 * OnDomContentLoaded takes those options and writes the PDF beside the page, either through the
 * DevTools protocol with a footer or through the plain print API. It sets the event when it
 * finishes, whatever the outcome. The waiting thread then deletes the HTML and moves the PDF to
 * the requested destination.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Web.WebView2.Core;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using was.azure.applicationinsights;

namespace was.droidtransfer.features.controls;

public sealed partial class WebViewPDFConverterUserControl : UserControl
{

	/// <summary>
	/// Token of the conversion in progress; the DOMContentLoaded handler reads it and
	/// SaveAsPdfAsync resets it to default afterwards.
	/// </summary>
	private CancellationToken conversionCancellation;

	public WebView2 WebView => PdfWebView;

	/// <summary>
	/// Conversion options of each source waiting to be loaded
	/// </summary>
	private readonly Dictionary<string, WebViewPDFConverterOptions> pendingOptions = [];
	public WebViewPDFConverterUserControl()
	{
		InitializeComponent();

		// Not awaited, so the constructor returns before the web view core exists.
		Load();
	}
	private async Task Load()
	{
		// Subscribed before EnsureCoreWebView2Async so the initialization event cannot be missed.
		PdfWebView.CoreWebView2Initialized += OnCoreWebView2Initialized;

		await PdfWebView.EnsureCoreWebView2Async();
	}

	private void OnCoreWebView2Initialized(WebView2 sender, CoreWebView2InitializedEventArgs args)
	{
		PdfWebView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
		PdfWebView.CoreWebView2.Settings.AreDefaultScriptDialogsEnabled = false;
		PdfWebView.CoreWebView2.Settings.AreDevToolsEnabled = false;
		PdfWebView.CoreWebView2.Settings.IsBuiltInErrorPageEnabled = false;
		PdfWebView.CoreWebView2.Settings.IsScriptEnabled = true;
		PdfWebView.CoreWebView2.Settings.IsStatusBarEnabled = false;
		PdfWebView.CoreWebView2.Settings.IsWebMessageEnabled = true;
		PdfWebView.CoreWebView2.Settings.IsZoomControlEnabled = true;

		// Queued to the UI thread, so the load handler is attached after this callback returns.
		this.DispatcherQueue.TryEnqueue(() =>
		{
			PdfWebView.CoreWebView2.DOMContentLoaded += OnDomContentLoaded;
		});

	}
	/// <summary>
	/// Static, so it is shared by every instance of the control; the pool thread resets and waits
	/// on it, and the load handler sets it.
	/// </summary>
	private static readonly ManualResetEvent conversionDone = new(false);
	/// <summary>
	/// A null pdfFile leaves the PDF beside the HTML file.
	/// </summary>
	public async Task<bool> SaveAsPdfAsync(string htmlFile, string? pdfFile = null, CancellationToken cancellationToken = default)
	{
		var options = new WebViewPDFConverterOptions()
		{
			DestinationPath = pdfFile
		};

		return await SaveAsPdfAsync(htmlFile, options, cancellationToken);

	}

	public async Task<bool> SaveAsPdfAsync(string htmlFile, WebViewPDFConverterOptions options, CancellationToken cancellationToken = default)
	{

		/// Winting for DOMContentLoaded does not always work,
		/// especially if the src has not changed,
		/// e.g. when the web view is being re-used for another source but has already loaded the same site.
		/// Sincere application users rarely convert the same source is less than 4s succession.
		/// Plus invdividual object results distinguish the conversion from a previous state.
		conversionCancellation = cancellationToken;
		// Runs off the UI thread because it blocks with Sleep and WaitOne, and the UI thread must
		// stay free to run the load handler.
		var task = Task.Run(() =>
		{
			var _cancellationToken = cancellationToken;
			var _htmlFile = htmlFile;
			var _this = this;
			var _options = options;
			{

				// Reset before navigating, so a Set from an earlier load cannot release this wait.
				conversionDone.Reset();

				Thread.Sleep(4000);

				if (_cancellationToken.IsCancellationRequested)
				{
					return false;
				}

				// htmlFile must be absolute; a relative path throws here, and the exception
				// surfaces from the awaited task.
				var uri = new Uri(_htmlFile, UriKind.Absolute);

				pendingOptions[uri.AbsoluteUri.ToString()] = _options;

				if (!_this.DispatcherQueue.TryEnqueue(() =>
				{
					PdfWebView.Source = uri;
				}))
				{
					ApplicationInsights.TrackException(new Exception("Failed to queue PDF conversion on UI dispatcher thread."));
					return false;
				}
				// No timeout; this returns only when the load handler's finally block runs.
				conversionDone.WaitOne();
				try
				{
					// The HTML source is removed whether or not printing succeeded; delete
					// failures are ignored.
					File.Delete(_htmlFile);
				}
				catch (Exception)
				{
				}
				// Mirrors the handler's output path, so C:\tmp\a.html is expected as C:\tmp\a.pdf.
				string pdf = Path.ChangeExtension(_htmlFile, ".pdf");
				if (!File.Exists(pdf))
				{
					ApplicationInsights.TrackException(new FileNotFoundException("Did not find PDF at " + pdf, pdf));
					return false;
				}
				if (_cancellationToken.IsCancellationRequested)
				{
					return false;
				}
				try
				{
					var destPath = _options.DestinationPath;
					// With no destination the PDF stays where it was printed and the call still
					// reports success; an existing destination file is replaced.
					if (destPath != null)
					{
						var destFileName = Path.GetFileName(destPath);
						destPath = Path.Combine(Path.GetDirectoryName(destPath) ?? "", destFileName);
						if (File.Exists(destPath))
							File.Delete(destPath);
						File.Move(pdf, destPath);
					}
				}
				catch (Exception ex)
				{
					ApplicationInsights.TrackException(ex);
					return false;
				}
				return true;
			}
		});
		var result = await task;
		// Cleared so that later loads do not observe this conversion's token.
		conversionCancellation = default;
		return result;
	}
	private async void OnDomContentLoaded(CoreWebView2 sender, CoreWebView2DOMContentLoadedEventArgs args)
	{
		try
		{
			// A matched entry is removed so it applies to one load only; a load without an entry
			// is still printed, with default options.
			if (!pendingOptions.TryGetValue(sender.Source, out var options))
			{
				options = new WebViewPDFConverterOptions();
			} else
			{
				pendingOptions.Remove(sender.Source);
			}

			// Returning here still reaches the finally block, so the waiting thread is released.
			if (conversionCancellation.IsCancellationRequested)
			{
				return;
			}

			// The PDF is written beside the loaded page, under its name with the ".pdf" extension,
			// where SaveAsPdfAsync looks for it.
			Uri destPath = new(Path.ChangeExtension(sender.Source.Replace("file:///", ""), ".pdf"));

			if (options.IncludePageNumbers || options.UseBatesNumbering)
			{

				string infoText;
				if (options.UseBatesNumbering)
				{
					// The Bates footer shows only the cleaned prefix text.
					infoText = @" <div style='width:100%; text-align:center;'>" + Html(options.BatesNumberingPrefix) + @"</div>";
				} else
				{
					infoText = @" <div style='width: 100 % ; font-size:0.8em;text-align: center;' > page <span style='content: ""counter(pageNumber)"" ; ' > </span> of <span style = 'content:""counter(totalPages)"";' > </span></div >";
				};


				// ReturnAsStream makes Page.printToPDF return a stream handle instead of inline
				// data, and the empty header template keeps the header blank.
				var headerFooterSettings = new Dictionary<string, object>
				{
					{ "displayHeaderFooter",true },
					{"printBackground" ,true },
					{"scale",  0.4} ,
					{"marginTop",  0.6 },
					{ "transferMode", "ReturnAsStream" },
					{"headerTemplate" ,@"<div></div>" },
					{"footerTemplate" ,infoText }
				};

				var headerFooterResult = await sender.CallDevToolsProtocolMethodAsync("Page.printToPDF", System.Text.Json.JsonSerializer.Serialize(headerFooterSettings));

				using JsonDocument doc = JsonDocument.Parse(headerFooterResult);

				// Without a stream handle nothing is written, so SaveAsPdfAsync later reports the
				// PDF as missing.
				if (doc.RootElement.TryGetProperty("stream", out var streamHandle))
				{
					await ReadCompleteStream(sender, streamHandle.GetString() ?? string.Empty, destPath.LocalPath, conversionCancellation);
				}
			}
			else
			{
				// Plain path with no footer, using the WebView2 print API.
				CoreWebView2PrintSettings printSettings = sender.Environment.CreatePrintSettings();
				printSettings.ShouldPrintBackgrounds = true;
				printSettings.ShouldPrintHeaderAndFooter = false;
				await sender.PrintToPdfAsync(destPath.LocalPath, printSettings);
			}

		}
		catch (Exception ex)
		{
			ApplicationInsights.TrackException(ex);
		} finally
		{
			// Set in finally so every handled load, whether it failed or was cancelled, releases
			// SaveAsPdfAsync.
			conversionDone.Set();
		}
	}

	/// <summary>
	/// Returns an empty string for null or whitespace; otherwise turns the entity and the listed
	/// space-like characters into ordinary spaces. "&amp;nbsp;" is replaced before "&amp;nbsp" so
	/// that no stray semicolon is left behind.
	/// </summary>
	private static string Html(string? text)
	{
		if (string.IsNullOrWhiteSpace(text))
		{
			return string.Empty;
		}

		// For instance, replace nonbreakable space &nbsp; by a space,
		// as such a character can occur even when unicode's UTF-8 encoding was selected.
		return text.Replace("&nbsp;", " ").Replace("&nbsp", " ")
			.Replace('\u0087', ' ').Replace('\u00A0', ' ').Replace('\u202F', ' ').Replace('\u1680', ' ');
	}

	/// <summary>
	/// Copies a DevTools stream into the file at _htmlFile, which the caller passes as the PDF
	/// path, in IO.read chunks of up to 32768 bytes until eof.
	/// </summary>
	private static async Task ReadCompleteStream(CoreWebView2 _webView, string handle, string _htmlFile, CancellationToken _cancellationToken)
	{
		if (string.IsNullOrWhiteSpace(handle))
		{
			return;
		}
		// FileMode.Create truncates any existing file at the path.
		using var fs = new FileStream(_htmlFile, FileMode.Create, FileAccess.Write, FileShare.Read, 81920);
		try
		{
			while (true)
			{
				// Throws OperationCanceledException; the calling handler catches it and logs it.
				_cancellationToken.ThrowIfCancellationRequested();

				var readParams = new Dictionary<string, object> { { "handle", handle }, { "size", 32768 } };
				var readJson = await _webView.CallDevToolsProtocolMethodAsync("IO.read", System.Text.Json.JsonSerializer.Serialize(readParams));

				using JsonDocument doc = JsonDocument.Parse(readJson);
				var root = doc.RootElement;

				var dataString = root.GetProperty("data").GetString() ?? string.Empty;
				// Chunks are decoded from base64 when flagged, otherwise taken as UTF-8 text.
				var isBase64 = root.TryGetProperty("base64Encoded", out var b) && b.GetBoolean();

				if (dataString.Length > 0)
				{
					var bytes = isBase64
						? Convert.FromBase64String(dataString)
						: Encoding.UTF8.GetBytes(dataString);

					await fs.WriteAsync(bytes, _cancellationToken);
				}

				bool eof = root.TryGetProperty("eof", out var e) && e.GetBoolean();
				if (eof) break;
			}
		}
		finally
		{
			// Closes the handle even after cancellation or a failed read.
			var closeParams = new Dictionary<string, object> { { "handle", handle } };
			await _webView.CallDevToolsProtocolMethodAsync("IO.close", System.Text.Json.JsonSerializer.Serialize(closeParams));
		}
	}

}
