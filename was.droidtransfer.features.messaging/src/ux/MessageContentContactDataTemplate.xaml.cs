/*
 * Fills a contact message bubble when its data context becomes Contact message content: the card
 * text is fetched and parsed, and the first card sets the title, a summary, two buttons and the
 * avatar. Children are found by position, so the Grid must keep the icon, the avatar border and
 * the text stack at indexes 0, 1 and 2, and the stack must hold the title, the summary and the
 * buttons in that order. The view button raises OnOpenContact with the card. The save button
 * raises OnRequestSaveContactFromMessageContent with the message content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using was.droidtransfer.features.messaging.data;
using was.std.android.contacts.data;

namespace was.droidtransfer.features.messaging.ux;

public sealed partial class MessageContentContactDataTemplate : ResourceDictionary
{
    public event EventHandler<VCardContent>? OnOpenContact;
    public event EventHandler<IMessageContent>? OnRequestSaveContactFromMessageContent;

    public MessageContentContactDataTemplate()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Any other data context or sender is ignored and leaves the element unchanged.
    /// </summary>
    private async void ElementDataContextChanged(object sender, DataContextChangedEventArgs args)
    {
        if ((args.NewValue is IMessageContent content) && (content.ContentType == MessageContentType.Contact)
            && (sender is Grid mainContainer))
        {
            var stackParent = (StackPanel)mainContainer.Children[2];
            var textBlock = (TextBlock)stackParent.Children[0];
            textBlock.FontWeight = FontWeights.Bold;

            VCardContent? vCard = null;

            try
            {
                // Any exception from fetching or parsing is swallowed, so vCard stays null and the
                // cleared state below is shown; with several cards only the first is used.
                if ((await content.GetContentAsync(2) is string vCardString) && (await VCardReader.ReadAsync(vCardString) is IEnumerable<VCardContent> vCards))
                    vCard = vCards.FirstOrDefault();
            }
            catch { }

            // A recycled item goes back to the generic icon; the avatar below shows again only for
            // a card with initials.
            mainContainer.Children[1].Visibility = Visibility.Collapsed;
            mainContainer.Children[0].Visibility = Visibility.Visible;

            // On an unreadable card the texts are cleared and the buttons disabled without a card,
            // so a recycled item keeps nothing of an earlier card and neither handler can fire.
            if (vCard == null)
            {
                textBlock.Text = string.Empty;
                ((TextBlock)stackParent.Children[1]).Text = string.Empty;
                foreach (Button button in ((StackPanel)stackParent.Children[2]).Children)
                {
                    button.IsEnabled = false;
                    button.Tag = null;
                }
                return;
            }

            textBlock.Text = vCard.DisplayName ?? "";

            ((TextBlock)stackParent.Children[1]).Text = FormatVCardSummary(vCard);

            var buttonStack = (StackPanel)stackParent.Children[2];
            var viewButton = (Button)buttonStack.Children[0];
            viewButton.IsEnabled = true;
            // OpenContact reads this Tag, so the view button passes the parsed card rather than
            // the message.
            viewButton.Tag = vCard;

            var saveToContacts = (Button)buttonStack.Children[1];
            saveToContacts.IsEnabled = true;
            saveToContacts.Tag = vCard;

            if (!string.IsNullOrWhiteSpace(vCard.Initials))
            {
                var avatarBorder = (Border)mainContainer.Children[1];
                ((TextBlock)avatarBorder.Child).Text = vCard.Initials.Replace(",", string.Empty).ToUpper();
                avatarBorder.Visibility = Visibility.Visible;
                ((FontIcon)mainContainer.Children[0]).Visibility = Visibility.Collapsed;
            }
        }
    }

    /// <summary>
    /// Builds up to three trimmed lines from the first organisation, e-mail and phone, skipping
    /// null or blank ones; each line ends in a newline, and a card without these gives an empty
    /// string.
    /// </summary>
    private static string FormatVCardSummary(VCardContent vCard)
    {
        var sb = new System.Text.StringBuilder();
        if (vCard.Org?.FirstOrDefault() is string org && !string.IsNullOrWhiteSpace(org))
            sb.AppendLine(org.Trim());
        if (vCard.Email?.FirstOrDefault()?.EmailAddress is string email && !string.IsNullOrWhiteSpace(email))
            sb.AppendLine(email.Trim());
        if (vCard.Tel?.FirstOrDefault()?.TelephoneNumber is string tel && !string.IsNullOrWhiteSpace(tel))
            sb.AppendLine(tel.Trim());
        return sb.ToString();
    }

    private void OpenContact(object sender, RoutedEventArgs args)
    {
        if (sender is Button button && button.Tag is VCardContent vCard)
            OnOpenContact?.Invoke(sender, vCard);
    }

    /// <summary>
    /// Reads the DataContext rather than the Tag, so listeners get the message content, not the
    /// parsed card.
    /// </summary>
    private void SaveContact(object sender, RoutedEventArgs args)
    {
        if (sender is Button button && button.DataContext is IMessageContent content)
            OnRequestSaveContactFromMessageContent?.Invoke(sender, content);
    }
}
