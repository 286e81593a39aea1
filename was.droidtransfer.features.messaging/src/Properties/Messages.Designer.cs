// Strongly-typed access to Properties/Messages.resx: the labels, column names and formats the
// messaging exporters and converters read (Messages.*, Resources.Strings.*, Resources.messaging_exporter_*).
// The resource files behind them were missing; they ship in plainest form.
namespace was.droidtransfer.features.messaging
{
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal static class Messages
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
            => resourceMan ??= new global::System.Resources.ResourceManager("was.droidtransfer.features.messaging.Properties.Messages", typeof(Messages).Assembly);

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        internal static string MessageThreadReportGeneratorHelper_MessageSectionDateFormat1 => ResourceManager.GetString("MessageThreadReportGeneratorHelper_MessageSectionDateFormat1", Culture);

        internal static string MessageThreadReportGenerator_ExportProgramFootnote => ResourceManager.GetString("MessageThreadReportGenerator_ExportProgramFootnote", Culture);

        internal static string MessageThreadReportGenerator_HeaderSectionSeparatorLine => ResourceManager.GetString("MessageThreadReportGenerator_HeaderSectionSeparatorLine", Culture);

        internal static string MessagingExport_AudioContent => ResourceManager.GetString("MessagingExport_AudioContent", Culture);

        internal static string MessagingExport_DateFormat => ResourceManager.GetString("MessagingExport_DateFormat", Culture);

        internal static string MessagingExport_DateRangeFormat => ResourceManager.GetString("MessagingExport_DateRangeFormat", Culture);

        internal static string MessagingExport_DefaultTitle => ResourceManager.GetString("MessagingExport_DefaultTitle", Culture);

        internal static string MessagingExport_ImageContent => ResourceManager.GetString("MessagingExport_ImageContent", Culture);

        internal static string MessagingExport_NoCommunicationsFoundInThread => ResourceManager.GetString("MessagingExport_NoCommunicationsFoundInThread", Culture);

        internal static string MessagingExport_NoContent => ResourceManager.GetString("MessagingExport_NoContent", Culture);

        internal static string MessagingExport_OtherContent => ResourceManager.GetString("MessagingExport_OtherContent", Culture);

        internal static string MessagingExport_ThreadNameFormat => ResourceManager.GetString("MessagingExport_ThreadNameFormat", Culture);

        internal static string MessagingExport_VideoContent => ResourceManager.GetString("MessagingExport_VideoContent", Culture);

        internal static string FromToFilterString => ResourceManager.GetString("FromToFilterString", Culture);

        internal static string UntilFilterString => ResourceManager.GetString("UntilFilterString", Culture);

        internal static string MessageTypeAudio => ResourceManager.GetString("MessageTypeAudio", Culture);

        internal static string MessageTypeVideo => ResourceManager.GetString("MessageTypeVideo", Culture);

        internal static string MessageTypeImage => ResourceManager.GetString("MessageTypeImage", Culture);

        internal static string MessageTypeUnknown => ResourceManager.GetString("MessageTypeUnknown", Culture);

        internal static string MessageTypeAudioWithTypeInfo => ResourceManager.GetString("MessageTypeAudioWithTypeInfo", Culture);

        internal static string MessageTypeVideoWithTypeInfo => ResourceManager.GetString("MessageTypeVideoWithTypeInfo", Culture);

        internal static string MessageTypeImageWithTypeInfo => ResourceManager.GetString("MessageTypeImageWithTypeInfo", Culture);

        internal static string MessageTypeUnknownWithTypeInfo => ResourceManager.GetString("MessageTypeUnknownWithTypeInfo", Culture);

        internal static string MessageTypeDocumentWithTypeInfo => ResourceManager.GetString("MessageTypeDocumentWithTypeInfo", Culture);

        internal static string MessagingSaveVideo => ResourceManager.GetString("MessagingSaveVideo", Culture);

        internal static string MessagingPreviewVideo => ResourceManager.GetString("MessagingPreviewVideo", Culture);

        internal static string MessagingSaveImage => ResourceManager.GetString("MessagingSaveImage", Culture);

        internal static string MessagingPreviewImage => ResourceManager.GetString("MessagingPreviewImage", Culture);

        internal static string String_FormMain_Message_Menu_Save => ResourceManager.GetString("String_FormMain_Message_Menu_Save", Culture);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal static class Resources
    {
        private static global::System.Resources.ResourceManager ResourceManager => Messages.ResourceManager;

        private static global::System.Globalization.CultureInfo Culture => Messages.Culture;

        internal static string messaging_exporter_computed_application => ResourceManager.GetString("messaging_exporter_computed_application", Culture);

        internal static string messaging_exporter_computed_correspondence => ResourceManager.GetString("messaging_exporter_computed_correspondence", Culture);

        internal static string messaging_exporter_computed_date => ResourceManager.GetString("messaging_exporter_computed_date", Culture);

        internal static string messaging_exporter_computed_date_of_communications => ResourceManager.GetString("messaging_exporter_computed_date_of_communications", Culture);

        internal static string messaging_exporter_computed_user_info => ResourceManager.GetString("messaging_exporter_computed_user_info", Culture);

        internal static string messaging_exporter_contact => ResourceManager.GetString("messaging_exporter_contact", Culture);

        internal static string messaging_exporter_content => ResourceManager.GetString("messaging_exporter_content", Culture);

        internal static string messaging_exporter_correspondences => ResourceManager.GetString("messaging_exporter_correspondences", Culture);

        internal static string messaging_exporter_count_audio => ResourceManager.GetString("messaging_exporter_count_audio", Culture);

        internal static string messaging_exporter_count_audios => ResourceManager.GetString("messaging_exporter_count_audios", Culture);

        internal static string messaging_exporter_count_contact => ResourceManager.GetString("messaging_exporter_count_contact", Culture);

        internal static string messaging_exporter_count_contacts => ResourceManager.GetString("messaging_exporter_count_contacts", Culture);

        internal static string messaging_exporter_count_document => ResourceManager.GetString("messaging_exporter_count_document", Culture);

        internal static string messaging_exporter_count_documents => ResourceManager.GetString("messaging_exporter_count_documents", Culture);

        internal static string messaging_exporter_count_image => ResourceManager.GetString("messaging_exporter_count_image", Culture);

        internal static string messaging_exporter_count_images => ResourceManager.GetString("messaging_exporter_count_images", Culture);

        internal static string messaging_exporter_count_video => ResourceManager.GetString("messaging_exporter_count_video", Culture);

        internal static string messaging_exporter_count_videos => ResourceManager.GetString("messaging_exporter_count_videos", Culture);

        internal static string messaging_exporter_me => ResourceManager.GetString("messaging_exporter_me", Culture);

        internal static string messaging_exporter_message_number => ResourceManager.GetString("messaging_exporter_message_number", Culture);

        internal static string messaging_exporter_message_type => ResourceManager.GetString("messaging_exporter_message_type", Culture);

        internal static string messaging_exporter_thread => ResourceManager.GetString("messaging_exporter_thread", Culture);

        internal static string messaging_exporter_timestamp => ResourceManager.GetString("messaging_exporter_timestamp", Culture);

        internal static class Strings
        {

            internal static string ExportAudioCount0 => ResourceManager.GetString("ExportAudioCount0", Culture);

            internal static string ExportAudioCountSingle0 => ResourceManager.GetString("ExportAudioCountSingle0", Culture);

            internal static string ExportContactCount0 => ResourceManager.GetString("ExportContactCount0", Culture);

            internal static string ExportContactCountSingle0 => ResourceManager.GetString("ExportContactCountSingle0", Culture);

            internal static string ExportDiskCount0 => ResourceManager.GetString("ExportDiskCount0", Culture);

            internal static string ExportDiskCountSingle0 => ResourceManager.GetString("ExportDiskCountSingle0", Culture);

            internal static string ExportImageCount0 => ResourceManager.GetString("ExportImageCount0", Culture);

            internal static string ExportImageCountSingle0 => ResourceManager.GetString("ExportImageCountSingle0", Culture);

            internal static string ExportVideoCount0 => ResourceManager.GetString("ExportVideoCount0", Culture);

            internal static string ExportVideoCountSingle0 => ResourceManager.GetString("ExportVideoCountSingle0", Culture);

            internal static string ExportCSVColumnId => ResourceManager.GetString("ExportCSVColumnId", Culture);

            internal static string ExportCSVColumnType => ResourceManager.GetString("ExportCSVColumnType", Culture);

            internal static string ExportCSVColumnDate => ResourceManager.GetString("ExportCSVColumnDate", Culture);

            internal static string ExportCSVColumnDirection => ResourceManager.GetString("ExportCSVColumnDirection", Culture);

            internal static string ExportCSVColumnName => ResourceManager.GetString("ExportCSVColumnName", Culture);

            internal static string ExportCSVColumnAddress => ResourceManager.GetString("ExportCSVColumnAddress", Culture);

            internal static string ExportCSVColumnText => ResourceManager.GetString("ExportCSVColumnText", Culture);

            internal static string ExportCSVColumnMedia => ResourceManager.GetString("ExportCSVColumnMedia", Culture);

            internal static string ExportCSVFileName1 => ResourceManager.GetString("ExportCSVFileName1", Culture);

            internal static string ExportCSVHeader1 => ResourceManager.GetString("ExportCSVHeader1", Culture);

            internal static string ExportCSVMetadataDT => ResourceManager.GetString("ExportCSVMetadataDT", Culture);

            internal static string ExportCSVMetadataExported01 => ResourceManager.GetString("ExportCSVMetadataExported01", Culture);

            internal static string ExportMessageEmojiSeparator => ResourceManager.GetString("ExportMessageEmojiSeparator", Culture);

            internal static string ExportMessagesCSV01 => ResourceManager.GetString("ExportMessagesCSV01", Culture);

            internal static string ExportMessagesDirectionReceived => ResourceManager.GetString("ExportMessagesDirectionReceived", Culture);

            internal static string ExportMessagesDirectionSent => ResourceManager.GetString("ExportMessagesDirectionSent", Culture);

            internal static string ExportMessagesDirectionUnknown => ResourceManager.GetString("ExportMessagesDirectionUnknown", Culture);

            internal static string ExportMessagesExportReceived => ResourceManager.GetString("ExportMessagesExportReceived", Culture);

            internal static string ExportMessagesExportSent => ResourceManager.GetString("ExportMessagesExportSent", Culture);

            internal static string UnknownApp => ResourceManager.GetString("UnknownApp", Culture);
        }
    }
}
