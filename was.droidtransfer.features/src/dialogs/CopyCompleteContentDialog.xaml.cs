/*
 * Shows the result of a finished copy and lets the user open the destination folder or turn this
 * dialog off. Setting FinishedWithErrors picks the title, the status text and whether the warning
 * is visible. CopyCompleteMessage then replaces the status text, so it must be set after
 * FinishedWithErrors or it is overwritten. DestinationSaveLocation enables the secondary button,
 * and clicking it launches that folder. Message text may carry asterisk markup, which
 * FormatResultMessage turns into italic and bold inlines. The do-not-show-again checkbox writes
 * straight to a copy setting.
 */
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using System;
using System.Collections.Generic;
using was.azure.applicationinsights;
using was.droidtransfer.features.settings;
using Windows.System;

namespace was.droidtransfer.features.dialogs;
public sealed partial class CopyCompleteContentDialog : ContentDialog
{
    private string destinationSaveLocation;
    private bool finishedWithErrors;
    
    public string DestinationSaveLocation
    {
        get => destinationSaveLocation;
        set
        {
            destinationSaveLocation = value;

            // A null or empty location hides and disables the secondary button, so the click
            // handler is not reached through the button with an empty path.
            if (string.IsNullOrEmpty(value))
            {
                SecondaryButtonText = string.Empty;
                IsSecondaryButtonEnabled = false;
            }
            else
            {
                SecondaryButtonText = "F_1_4013".ResourceString();
                IsSecondaryButtonEnabled = true;
            }
        }
    }

    public bool FinishedWithErrors
    {
        get => finishedWithErrors;
        set
        {
            finishedWithErrors = value;
            if (value)
            {
                Title = "F_1_4003".ResourceString();
                statusInformation.Text = "F_1_4005".ResourceString();
                warningMessage.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
            }
            else
            {
                Title = "F_1_4002".ResourceString();
                statusInformation.Text = "F_1_4004".ResourceString();
                warningMessage.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
            }
        }
    }

    /// <summary>
    /// Supports a markup convention to italicize and bold text.
    /// </summary>
    public string CopyCompleteMessage
    {
        get => statusInformation.Text;
        set
        {
            statusInformation.Inlines.Clear();

            // Text with no asterisk is assigned directly; otherwise each parsed inline is appended
            // to the just-cleared collection.
            if (value.Contains('*'))
            {
                foreach (var item in FormatResultMessage(value))
                {
                    statusInformation.Inlines.Add(item);
                }

                return;
            }
            
            statusInformation.Text = value;
        }
    }

    public CopyCompleteContentDialog()
    {
        this.InitializeComponent();
    }

    public CopyCompleteContentDialog(Microsoft.UI.Xaml.XamlRoot root, bool finishedWithErrors = false)
    {
        // XamlRoot is set before the control loads, and FinishedWithErrors only after
        // InitializeComponent, because its setter writes to the named statusInformation and
        // warningMessage elements.
        XamlRoot = root;
        this.InitializeComponent();
        this.FinishedWithErrors = finishedWithErrors;
    }

    private async void ContentDialog_SecondaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        if (destinationSaveLocation == null)
            return;

        try
        {
            // A launch failure is logged together with the path rather than rethrown, so the
            // exception does not escape this async void handler.
            await Launcher.LaunchFolderPathAsync(destinationSaveLocation);
        } 
        catch(Exception ex)
        {
            ApplicationInsights.TrackException(ex, new Dictionary<string, string>()
            {
                { "Exception.Information", destinationSaveLocation }
            });
        }
    }

    private void DoNotShowAgain_Click(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        // Checked turns the copy-complete message off; unchecked or an indeterminate (null) state
        // turns it back on.
        SettingsCopyToPCPage.DisplayCopyCompleteMessage = !doNotShowAgain.IsChecked.GetValueOrDefault();
    }

    private static IEnumerable<Inline> FormatResultMessage(string message)
    {
        if (string.IsNullOrEmpty(message))
            yield break;

        if (!message.Contains('*'))
        {
            yield return new Microsoft.UI.Xaml.Documents.Run() { Text = message };
            yield break;
        }

        // Walks the message, emitting plain text up to each asterisk run and a styled inline for
        // each marked segment. For "a *b* **c**" this yields Run "a ", Italic "b", Run " " and
        // Bold "c", and current ends at the message length.
        var current = 0;
        while (current < message.Length)
        {
            var index = message.IndexOf('*', current);
            if (index == -1)
            {
                yield return new Microsoft.UI.Xaml.Documents.Run
                {
                    Text = message[current..]
                };
                yield break;
            }

            if (index > current)
            {
                yield return new Microsoft.UI.Xaml.Documents.Run
                {
                    Text = message[current..index]
                };
            }

            // Counts the consecutive asterisks; that count picks the style, and the closing marker
            // must be a run of the same length.
            var repeats = 1;
            while (index + repeats < message.Length && message[index + repeats] == '*')
                repeats++;

            // An opening marker with no matching close is emitted literally, asterisks included,
            // and parsing stops; for "x *y" the inlines are "x " and "*y".
            var end = message.IndexOf(new string('*', repeats), index + repeats);
            if (end == -1)
            {
                yield return new Microsoft.UI.Xaml.Documents.Run
                {
                    Text = message[index..]
                };
                yield break;
            }

            var segment = message[(index + repeats)..end];
            Inline i;

            switch (repeats)
            {
                case 1:
                    i = new Italic
                    {
                        Inlines = {
                                new Microsoft.UI.Xaml.Documents.Run { Text = segment }
                            }
                    };
                    break;
                case 2:
                    i = new Bold
                    {
                        Inlines = {
                                new Microsoft.UI.Xaml.Documents.Run { Text = segment }
                            }
                    };
                    break;
                case 3:
                    i = new Bold
                    {
                        Inlines =
                        {
                            new Italic
                            {
                                Inlines =
                                {
                                    new Microsoft.UI.Xaml.Documents.Run
                                    {
                                        Text = segment
                                    }
                                }
                            }
                        }
                    };
                    break;
                // Four or more asterisks drop the markers and keep the enclosed text unstyled.
                default:
                    i = new Microsoft.UI.Xaml.Documents.Run { Text = segment };
                    break;
            }

            yield return i;

            // Resumes just after the closing marker.
            current = end + repeats;
        }
    }
}
