/*
 * Shows an HTML clipboard fragment in a WebView2 control. Setting HTMLContent wraps the fragment
 * in a complete UTF-8 page, appends a script, and passes the page to DispatchPropertySet. That
 * method waits for the core web view, applies its settings and then navigates to the string. The
 * script adds a style that stops pointer events on anchors, then walks the body's text nodes,
 * skipping anchors, scripts and styles, and turns URLs, email addresses and phone-number-like runs
 * into anchors.
 */
using System;

using Microsoft.UI.Xaml.Controls;

namespace was.droidtransfer.features.clipboard.controls
{
    /// <summary>
    /// A user control that displays HTML clipboard content in a web view.
    /// </summary>
    public sealed partial class HTMLClipboardDataViewer : UserControl
    {
        /// <summary>
        /// Holds the last assigned fragment so that the setter can skip a reload when the same
        /// value is assigned again.
        /// </summary>
        private string _htmlContent;

        /// <summary>
        /// Gets or sets the HTML content to display in the WebView.
        /// </summary>
        public string HTMLContent
        {
            get => _htmlContent;
            set
            {
                // An equal string, including null assigned over null, returns here, so no new page
                // is built and no navigation starts.
                if (_htmlContent == value)
                {
                    return;
                }

                // A null value is stored as null but rendered as an empty body, because the page
                // text uses value ?? string.Empty.
                _htmlContent = value;

                // We need to hook up the javascript to disable all links

                // ReSharper disable StringLiteralTypo
                const string jsCode = @"
var style = document.createElement('style');
style.innerHTML = 'a { pointer-events: none; cursor: default; }';
document.head.appendChild(style);

function linkify(text) {
    const urlRegex = /https?:\/\/[^\s<>""']+/gi;
    const emailRegex = /[-_a-zA-Z0-9+%.]{1,100}@(?:[a-zA-Z0-9-]{1,50}\.)+[a-zA-Z0-9]{2,6}/gi;
    const phoneRegex = /(?<=^|[\s:]|[\(\[\{«‹‘“>])(?:[-+()x\s./[\]{}–—n,≡‡⁂–~]*\d[-+()×\s./[\]{}—@@0◊҈‖–~,]*){9,15}(?![\d])/gs;

    const combinedRegex = new RegExp(`${urlRegex.source}|${emailRegex.source}|${phoneRegex.source}`, 'gi');

    return text.replace(combinedRegex, (match) => {
        urlRegex.lastIndex = emailRegex.lastIndex = phoneRegex.lastIndex = 0;
        if (urlRegex.test(match)) {
            return `<a href=""${match}"">${match}</a>`;
        } else if (emailRegex.test(match)) {
            return `<a href=""mailto:${match}"">${match}</a>`;
        } else if (phoneRegex.test(match)) {
            const cleanedNumber = match.replace(/\s+/g, '');
            return `<a href=""tel:${cleanedNumber}"">${match}</a>`;
        }
    });
}

function convertToLinks() {
    const walk = (node) => {
        if (!node) return;

        if (node.nodeType === 3) { // TEXT_NODE
            // The text is escaped and parsed, so the links are elements and the rest stays text.
            const span = document.createElement('span');
            span.innerHTML = linkify(node.nodeValue.replace(/&/g, '&amp;').replace(/</g, '&lt;').replace(/>/g, '&gt;'));
            node.replaceWith(...span.childNodes);
        }
        else if (node.tagName !== 'A' && node.tagName !== 'SCRIPT' &&
                 node.tagName !== 'STYLE') {
            Array.from(node.childNodes).forEach(walk);
        }
    };

    walk(document.body);
}

convertToLinks();
";

                // ReSharper restore StringLiteralTypo

                DispatchPropertySet("<!DOCTYPE html><html><head><meta charset=\"utf-8\" /></head><body>" + (value ?? string.Empty) + "<script>" + jsCode + "</script></body></html>");
            }

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HTMLClipboardDataViewer"/> class.
        /// </summary>
        public HTMLClipboardDataViewer()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Because this method is async void, the setter returns before navigation, and any
        /// exception is not passed back to the caller.
        /// </summary>
        private async void DispatchPropertySet(string htmlContent)
        {
            // CoreWebView2 is null until this initialization completes, so every settings access
            // below must come after the await.
            await WebView.EnsureCoreWebView2Async();

            // Some settings we need
            WebView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
            WebView.CoreWebView2.Settings.AreDefaultScriptDialogsEnabled = false;
            WebView.CoreWebView2.Settings.AreDevToolsEnabled = false;
            WebView.CoreWebView2.Settings.IsBuiltInErrorPageEnabled = false;
            // Scripts must stay enabled, or the appended script that styles and creates links
            // would not run.
            WebView.CoreWebView2.Settings.IsScriptEnabled = true;
            WebView.CoreWebView2.Settings.IsStatusBarEnabled = false;
            WebView.CoreWebView2.Settings.IsWebMessageEnabled = true;
            WebView.CoreWebView2.Settings.IsZoomControlEnabled = true;

            // The page is loaded from the string itself rather than from a URL, so the appended
            // script runs inside it.
            WebView.NavigateToString(htmlContent);
        }
    }
}
