using was.android.connect.common;

namespace was.droidtransfer.features.messaging.keys;

/// <summary>
/// Names the messaging page uses for picker choices, named elements, dialog nouns and traces.
/// </summary>
internal static class MessagingKeys
{
    /// <summary>
    /// Tells the device an export or save is running, as [key, true] before and [key, false]
    /// after, so the companion keeps working in the background meanwhile (the music export sends
    /// the same switch).
    /// </summary>
    internal const string Opt_SetFlagThreadRunning_Key = AndroidJsonRequests.BackgroundMode;
    internal const string Some_MessagingExportWorker_Thread_Active_Key = "enabled";

    // Save-picker choices: each format's label and extension.
    internal const string Standard_Html = ".html";
    internal const string Standard_PDF = ".pdf";
    internal const string Standard_Text = ".txt";
    internal const string Standard_Std = ".csv";
    internal const string BestResolutionJpegByte_Key = "Image";
    internal const string Video_Key = "Video";
    internal const string Audio_Key = "Audio";
    internal const string Contact_Key = "Contact";
    internal const string VCardFileExtension_Key = ".vcf";

    /// <summary>
    /// The folder picker's file-type filter.
    /// </summary>
    internal const string MessagingImageVideoDestinationSelectionText = "*";

    /// <summary>
    /// Name of a forensic CSV covering several conversations; {0} is the export's start time.
    /// </summary>
    internal const string MessagingThreadPage_CSVForensicsFileName_IncludingMessageText = "Forensic CSV {0}";

    /// <summary>
    /// The print export's file in the temporary folder: the same name the export is given.
    /// </summary>
    internal static string PrintFileName_Key => StringResources.GetString(30508);

    // Named elements of the messages page (MessagesFeaturePage.xaml).
    internal const string MessagingPage_TextSearchTextBox = "TextSearchTextBox";
    internal const string MessagingPage_MessageThreadPage = "MessageThreadPage";
    internal const string MessagingPage_DateFilteringThreadPage = "MessageThreadPage";

    // The nouns of the copy-complete dialog (singular, plural).
    internal const string ConversationsCopyIncompleteMessage = "conversation";
    internal const string ConversationMessagesCopyIncompleteMessage = "conversations";
    internal const string PhotosCopyIncompleteMessage = "attachment";
    internal const string MessagesCopyIncompleteMessage = "attachments";
    internal const string ContactsCopyIncompleteMessage = "contact";
    internal const string ContactMessagesCopyIncompleteMessage = "contacts";
    internal const string MessageCenter_PingingForAllClear_CopyProgressAppBarUserController_ProgressString = "Saving";

    // Trace names and their property.
    internal const string Stu_ECopyStatus_Key = "CopyStatus";
    internal const string Stu_Complete = "Complete";
    internal const string Stu_Not_Completed = "Not completed";
    internal const string Msg_Null_Placeholder_Key = "[null]";
    internal const string MessagingPage_Handle_OnItemCopied_Status_To_Completed_Key = "Messaging export completed";
    internal const string MessagingPage_InitiatePrint_Print_Key = "Messaging print";
    internal const string MessagingPage_SaveSingleMessageContent_ContentCopiedToPCPath_SaveMessageContentMessageContext_Key = "Messaging attachment saved";
    internal const string MessagingPage_SaveAttachments_ContentCopiedToPCPath_SaveMessageContentMessageContext_Key = "Messaging attachments saved";

    internal static class ApplicationKeys
    {
        /// <summary>
        /// The trial's media allowance, as the app sets it up (TokenAllowance "media").
        /// </summary>
        internal const string TrialModeLimit_Media_Keyword_Count = "media";
    }
}
