using System;
using System.Text;
using was.android.communication.client;
using was.droidtransfer.features.data;
using was.droidtransfer.features.export;

#region Usings
using was.droidtransfer.features.messaging.data;
#endregion

namespace was.droidtransfer.features.messaging.export
{
    public class MessagingExportOptions : ExportOptions
    {
        #region Private Fields
        private readonly AndroidClient androidClient;
        /// <summary>
        /// One generator per options object, so attachment numbering spans every thread exported
        /// with these options.
        /// </summary>
        private readonly MessageAttachmentNameGenerator attachmentNameGenerator = new ();
        private DateFilterOptions dateFilterOptions;
        private bool displayContactImages;
        private bool embedMedia;
        private MessageExportLayout exportLayout;
        private MessageFontSizeStyle fontSizeStyle = MessageFontSizeStyle.Medium;
        private MessageFooterStyle footerStyle;
        private MessagingExportFormat format;
        private string mediaExportPath;
        private string purchaseUrl;
        private string searchterm;
        private bool trial = true;
        /// <summary>
        /// Both parts are null until set; callers should test each part rather than the tuple.
        /// </summary>
        private (string sender, string number) customSenderDetails = (null, null);
        private MessageThread threadToExport;
        #endregion

        #region Readonly Fields
        /// <summary>
        /// Fixed at construction so every file in one export shares the same timestamp.
        /// </summary>
        private readonly DateTime exportDateUtc;
        private readonly string androidClientInstance;
        private readonly string helperClientInstance;
        private readonly string deviceModel;
        private readonly string androidVersion;
        #endregion

        #region Public Properties
        public AndroidClient AndroidClient
        {
            get => androidClient;
        }
        public MessageAttachmentNameGenerator AttachmentNameGenerator
        {
            get => attachmentNameGenerator;
        }
        public DateFilterOptions DateFilterOptions
        {
            get { return dateFilterOptions; }
            set { dateFilterOptions = value; }
        }
        public bool DisplayContactImages
        {
            get { return displayContactImages; }
            set { displayContactImages = value; }
        }
        public bool EmbedMedia
        {
            get { return embedMedia; }
            internal set { embedMedia = value; }
        }
        public MessageExportLayout ExportLayout
        {
            get { return exportLayout; }
            set { exportLayout = value; }
        }
        public MessageFontSizeStyle FontSizeStyle
        {
            get { return fontSizeStyle; }
            set { fontSizeStyle = value; }
        }

        public MessageFooterStyle FooterStyle
        {
            get { return footerStyle; }
            set { footerStyle = value; }
        }

        /// <summary>
        /// Gets or sets the export format for saved messages.
        /// Defaults to HTML.
        /// </summary>
        public MessagingExportFormat Format
        {
            get => format;
            internal set => format = value;
        }
        public string MediaExportPath
        {
            get => mediaExportPath;
            internal set => mediaExportPath = value;
        }
        public string PurchaseUrl
        {
            get => purchaseUrl;
            set => purchaseUrl = value;
        }
        public string SearchTerm
        {
            get => searchterm;
            set => searchterm = value;
        }
        public bool Trial
        {
            get => trial;
            set => trial = value;
        }
        public (string sender, string number) CustomSenderDetails
        {
            get => customSenderDetails;
            set => customSenderDetails = value;
        }
        public MessageThread CachedMessageThread
        {
            get => threadToExport;
            set => threadToExport = value;
        }
        public DateTime ExportDateUtc
        {
            get => exportDateUtc;
        }
        /// <summary>
        /// Gets whether the current export format is a single-file export (creates one file for all messages/contacts).
        /// Single-file formats include ForensicCSV.
        /// </summary>
        public bool IsSingleFileExport
        {
            // Only ForensicCSV writes one file for all threads; every other format is per-thread.
            get => Format == MessagingExportFormat.ForensicCSV;
        }

        #region Footer Properties
        public string ApplicationVersionString
        {
            get => androidClientInstance;
        }
        public string HelperVersionString
        {
            get => helperClientInstance;
        }
        public string DeviceModel
        {
            get => deviceModel;
        }
        /// <summary>
        /// Settable, unlike the other device fields, so the footer serial can be replaced after
        /// construction; defaults to an empty string, never null.
        /// </summary>
        public string DeviceSerialNumber { get; set; }
        public string AndroidVersionString
        {
            get => androidVersion;
        }
        #endregion

        #region Numbering Properties (Phase 2)
        /// <summary>
        /// Gets or sets whether to include sequential message numbering in exports.
        /// When enabled, each message in the export will be prefixed with an incrementing number.
        /// </summary>
        public bool IncludeMessageNumbering { get; set; } = false;

        /// <summary>
        /// Gets or sets the current message number counter.
        /// This is used internally during export to track the current message number.
        /// </summary>
        public int MessageNumberingValue { get; private set; } = 0;

        /// <summary>
        /// Gets or sets whether to include Bates-style numbering (e.g., PREFIX-000001) in exports.
        /// When enabled, each message gets a unique Bates number with an optional custom prefix.
        /// </summary>
        public bool IncludeBatesNumbering { get; set; } = false;

        /// <summary>
        /// Gets or sets the custom prefix for Bates numbering (e.g., "DEF-", "EXHIBIT-A-").
        /// If null or empty, no prefix will be added.
        /// </summary>
        public string BatesNumberingPrefix { get; set; }

        /// <summary>
        /// Gets or sets whether to include page numbers in PDF footers.
        /// Default is false.
        /// </summary>
        public bool IncludePageNumbers { get; set; } = false;
        #endregion
        #endregion

        #region Constructor
        public MessagingExportOptions(AndroidClient androidClient)
        {
            this.androidClient = androidClient;
            // The overload taking an export date replaces this value after this constructor runs.
            exportDateUtc = DateTime.UtcNow;
            androidClientInstance = AndroidClient.DesktopVersionFull ?? string.Empty;
            helperClientInstance = AndroidClient.HelperVersionFull ?? string.Empty;
            var deviceManufacturer = DeviceInformationStore.DeviceInformation?.Manufacturer ?? string.Empty;
            var model = DeviceInformationStore.DeviceInformation?.Model ?? string.Empty;
            // Manufacturer is prepended only when both parts have text; otherwise the model alone
            // is kept, possibly empty.
            if (!string.IsNullOrWhiteSpace(deviceManufacturer) && !string.IsNullOrWhiteSpace(model))
            {
                model = deviceManufacturer + @" " + model;
            }
            deviceModel = model;
            // All device strings fall back to empty so footer code can read Length without null
            // checks.
            DeviceSerialNumber = DeviceInformationStore.DeviceInformation?.SerialNumber ?? string.Empty;
            androidVersion = DeviceInformationStore.DeviceInformation?.AndroidVersion ?? string.Empty;
        }

        public MessagingExportOptions(AndroidClient androidClient, DateTime exportDate) : this(androidClient)
        {
            exportDateUtc = exportDate;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Returns the fallback for null or blank names; otherwise trims and splits joined words,
        /// so "FreeDroidSMS" stays as is but "GalaxyPhone" becomes "Galaxy Phone".
        /// </summary>
        public static string FormatProductName(string productName, string fallbackValue)
        {   
            if (string.IsNullOrWhiteSpace(productName))
            {
                return fallbackValue;
            }

            var sb = new StringBuilder(productName.Trim());
            
            // Match CamelCaps - find boundaries between camel caps words (like Samsung Galaxy S23)
            // to insert spaces, where words are entered as one camelcaps word
            for (var i = 1; i < sb.Length - 1; i++)
            {
                if (char.IsLower(sb[i - 1]) && char.IsUpper(sb[i]))
                {
                    sb.Insert(i, ' ');
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Generates the next message number prefix and increments the counter.
        /// </summary>
        /// <returns>The message numbering prefix in format "000001. " or empty string if numbering is disabled.</returns>
        public string GetMessageNumberingPrefix()
        {
            if (!IncludeMessageNumbering)
                return string.Empty;

            // Numbering starts at 1 after a reset and is padded to six digits: the 42nd call gives
            // "000042. ".
            MessageNumberingValue++;
            // Values above 999999 are not truncated, they simply print more digits.
            return MessageNumberingValue.ToString().PadLeft(6, '0') + ". ";
        }

        /// <summary>
        /// Resets the message numbering counter to 0.
        /// Should be called at the start of each new export session.
        /// </summary>
        public void ResetMessageNumberingPrefix()
        {
            MessageNumberingValue = 0;
        }
        #endregion
    }
}
