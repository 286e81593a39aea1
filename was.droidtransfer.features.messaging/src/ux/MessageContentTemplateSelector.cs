/*
 * Picks the data template for one message attachment from its content type, the connected phone
 * helper's version and the click-to-load setting. All templates are supplied through the public
 * properties, usually from XAML. Both selection overrides end in the single-argument method. That
 * method reads AndroidClient.HelperVersion and MessagingSettingsPage.ClickToLoadMedia on every
 * call, so a change to either takes effect the next time an item's template is selected. Any
 * failure during selection yields UnknownTemplate.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using was.android.communication.client;
using was.droidtransfer.features.messaging.data;

namespace was.droidtransfer.features.messaging.ux;

/// <summary>
/// Chooses how an attachment is displayed from its content type, the phone helper version and the
/// click-to-load setting.
/// </summary>
public class MessageContentTemplateSelector : DataTemplateSelector
{
    /// <summary>
    /// Each field backs the property of the same name. A template that is never assigned stays
    /// null, and null is then returned for the content types mapped to it.
    /// </summary>
    private DataTemplate imageTemplate;
    private DataTemplate imageFallbackTemplate;
    private DataTemplate videoTemplate;
    private DataTemplate videoFallbackTemplate;
    private DataTemplate audioTemplate;
    private DataTemplate audioFallbackTemplate;
    private DataTemplate textTemplate;
    private DataTemplate contactTemplate;
    private DataTemplate documentTemplate;
    private DataTemplate genericTemplate;
    private DataTemplate unknownTemplate;

    public DataTemplate ImageTemplate
    {
        get
        {
            return imageTemplate;
        }

        set
        {
            imageTemplate = value;
        }
    }

    public DataTemplate ImageFallbackTemplate
    {
        get
        {
            return imageFallbackTemplate;
        }

        set
        {
            imageFallbackTemplate = value;
        }
    }

    public DataTemplate VideoTemplate
    {
        get
        {
            return videoTemplate;
        }

        set
        {
            videoTemplate = value;
        }
    }

    public DataTemplate VideoFallbackTemplate
    {
        get
        {
            return videoFallbackTemplate;
        }

        set
        {
            videoFallbackTemplate = value;
        }
    }

    public DataTemplate AudioTemplate
    {
        get
        {
            return audioTemplate;
        }

        set
        {
            audioTemplate = value;
        }
    }

    public DataTemplate AudioFallbackTemplate
    {
        get
        {
            return audioFallbackTemplate;
        }

        set
        {
            audioFallbackTemplate = value;
        }
    }

    public DataTemplate TextTemplate
    {
        get
        {
            return textTemplate;
        }

        set
        {
            textTemplate = value;
        }
    }

    public DataTemplate ContactTemplate
    {
        get
        {
            return contactTemplate;
        }

        set
        {
            contactTemplate = value;
        }
    }

    public DataTemplate DocumentTemplate
    {
        get
        {
            return documentTemplate;
        }

        set
        {
            documentTemplate = value;
        }
    }

    public DataTemplate GenericTemplate
    {
        get
        {
            return genericTemplate;
        }

        set
        {
            genericTemplate = value;
        }
    }

    public DataTemplate UnknownTemplate
    {
        get
        {
            return unknownTemplate;
        }

        set
        {
            unknownTemplate = value;
        }
    }

    /// <summary>
    /// Tries each rule in turn: a non-content item gets UnknownTemplate, then a newer helper uses
    /// the first switch, and everything else uses the second switch.
    /// </summary>
    protected override DataTemplate SelectTemplateCore(object item)
    {
        try
        {
            // A null item, or one that does not implement IMessageContent, fails the cast and ends
            // up here as null.
            IMessageContent content = item as IMessageContent;
            if (content == null)
            {
                return UnknownTemplate;
            }

            // Helpers at version 4.09 or later pick audio by the click-to-load setting like image and
            // video; older helpers always get the plain audio template.
            if (AndroidClient.HelperVersion >= 4.09)
            {
                // For example, with helper version 4.09 and ClickToLoadMedia true, an Audio item
                // returns AudioFallbackTemplate. With version 4.08 the same item skips this switch
                // and returns GenericTemplate from the switch below.
                switch (content.ContentType)
                {
                    case MessageContentType.Image:
                        // The click-to-load setting chooses between the template that loads at once
                        // and the one that loads on a click; video and audio follow the same pattern.
                        return !MessagingSettingsPage.ClickToLoadMedia ? ImageTemplate : ImageFallbackTemplate;
                    case MessageContentType.Video:
                        return !MessagingSettingsPage.ClickToLoadMedia ? VideoTemplate : VideoFallbackTemplate;
                    case MessageContentType.Audio:
                        return !MessagingSettingsPage.ClickToLoadMedia ? AudioTemplate : AudioFallbackTemplate;
                    case MessageContentType.Text:
                        return TextTemplate;
                    case MessageContentType.Contact:
                        return ContactTemplate;
                    case MessageContentType.Document:
                        return DocumentTemplate;
                    // Covers any ContentType value not listed above, including values added to the
                    // enum later, so new kinds render with the unknown template rather than
                    // failing.
                    default:
                        return UnknownTemplate;
                }
            }

            // Same mapping as above except audio, which here ignores the click-to-load setting.
            switch (content.ContentType)
            {
                case MessageContentType.Image:
                    return !MessagingSettingsPage.ClickToLoadMedia ? ImageTemplate : ImageFallbackTemplate;
                case MessageContentType.Video:
                    return !MessagingSettingsPage.ClickToLoadMedia ? VideoTemplate : VideoFallbackTemplate;
                case MessageContentType.Audio:
                    // This returns GenericTemplate, not AudioTemplate, whatever the click-to-load
                    // setting is.
                    return GenericTemplate;
                case MessageContentType.Text:
                    return TextTemplate;
                case MessageContentType.Contact:
                    return ContactTemplate;
                case MessageContentType.Document:
                    return DocumentTemplate;
                default:
                    return UnknownTemplate;
            }
        }
        catch (Exception)
        {
            return UnknownTemplate;
        }
    }

    /// <summary>
    /// The container is ignored, so an item gets the same template whichever container hosts it.
    /// </summary>
    protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
    {
        return SelectTemplateCore(item);
    }
}
