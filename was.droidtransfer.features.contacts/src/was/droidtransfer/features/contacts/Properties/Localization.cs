// Strongly-typed access to Properties/Localization.resx: the phrase and string classes this folder's pages and
// workers read.
namespace was.droidtransfer.features.contacts.Properties
{
    /// <summary>
    /// Single lookup point for all the text classes below, across three namespaces. Each of them
    /// reads this assembly's one Localization table through Get, so a new entry in the .resx only
    /// needs one property that calls Get with that exact key.
    /// </summary>
    internal static class LocalizationResources
    {
        /// <summary>
        /// Cached manager. It stays null until the first text is read.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;

        /// <summary>
        /// Created on first use by ??= and reused after that. The base name must match the manifest
        /// name of the embedded Localization resources. If it does not, the first GetString call
        /// throws MissingManifestResourceException instead of returning null.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager =>
            resourceMan ??= new global::System.Resources.ResourceManager("was.droidtransfer.features.contacts.Properties.Localization", typeof(LocalizationResources).Assembly);

        /// <summary>
        /// No culture is passed, so ResourceManager uses the current UI culture at the moment of
        /// each read and falls back to the neutral resources. An unknown key returns null. Nothing
        /// is cached per property, so after a culture switch the next read already shows the new
        /// language.
        /// </summary>
        internal static string Get(string key) => ResourceManager.GetString(key);
    }
}

namespace was.droidtransfer.localization
{
    using was.droidtransfer.features.contacts.Properties;

    /// <summary>Texts of the backup and restore pages.</summary>
    internal static class Phrases
    {
        /// <summary>
        /// Each property reads its text again on every access. The key string, not the property
        /// name, selects the entry, so the two can be renamed independently. A key missing from the
        /// .resx makes the property null at run time; the build does not fail.
        /// </summary>
        internal static string AceQuoteContactImageBackupCopyQuote => LocalizationResources.Get("AceQuoteContactImageBackupCopyQuote");
        internal static string AceQuoteContactImageRestoreCopyQuote => LocalizationResources.Get("AceQuoteContactImageRestoreCopyQuote");
        internal static string AceQuoteStoppingQuote => LocalizationResources.Get("AceQuoteStoppingQuote");
        internal static string AllContacts => LocalizationResources.Get("AllContacts");
        internal static string AssociatedFileExtensionDescriptionBackup => LocalizationResources.Get("AssociatedFileExtensionDescriptionBackup");
        internal static string ContactsBackupSuccessMessage => LocalizationResources.Get("ContactsBackupSuccessMessage");
        internal static string ContactsBackupSuccessMessageTitle => LocalizationResources.Get("ContactsBackupSuccessMessageTitle");
        internal static string ContactsRestoreSuccessMessage => LocalizationResources.Get("ContactsRestoreSuccessMessage");
        internal static string ContactsRestoreSuccessMessageTitle => LocalizationResources.Get("ContactsRestoreSuccessMessageTitle");
        internal static string CopyingBackupToDevice => LocalizationResources.Get("CopyingBackupToDevice");
        internal static string CopyingFromPCQuote => LocalizationResources.Get("CopyingFromPCQuote");
        internal static string DefaultContactsRestoreName => LocalizationResources.Get("DefaultContactsRestoreName");
        internal static string DialogOkButton => LocalizationResources.Get("DialogOkButton");
        internal static string ErrorOpeningFile => LocalizationResources.Get("ErrorOpeningFile");
        internal static string ErrorReadingContacts => LocalizationResources.Get("ErrorReadingContacts");
        internal static string ErrorTitle => LocalizationResources.Get("ErrorTitle");
        internal static string ErrorWritingContacts => LocalizationResources.Get("ErrorWritingContacts");
        internal static string MessageRestoreFailureFormat => LocalizationResources.Get("MessageRestoreFailureFormat");
        internal static string NoBackupContactsMessage => LocalizationResources.Get("NoBackupContactsMessage");
        internal static string NoBackupContactsTitle => LocalizationResources.Get("NoBackupContactsTitle");
        internal static string NoContactsMessage => LocalizationResources.Get("NoContactsMessage");
        internal static string NoContactsTitle => LocalizationResources.Get("NoContactsTitle");
        internal static string ReadingBackupMessage => LocalizationResources.Get("ReadingBackupMessage");
        internal static string ReadingBackupTitle => LocalizationResources.Get("ReadingBackupTitle");
    }

    /// <summary>Texts of the upload page.</summary>
    internal static class Resources
    {
        /// <summary>
        /// Same pattern as Phrases and the same table, so a key used in both classes would return
        /// the same text.
        /// </summary>
        internal static string AllContactsGroupTitle => LocalizationResources.Get("AllContactsGroupTitle");
        internal static string CancellingMessage => LocalizationResources.Get("CancellingMessage");
        internal static string CopyMessageCaption => LocalizationResources.Get("CopyMessageCaption");
        internal static string CopyingContactsFailureMessage => LocalizationResources.Get("CopyingContactsFailureMessage");
        internal static string CopyingFinishedCaption => LocalizationResources.Get("CopyingFinishedCaption");
        internal static string ErrorCaption => LocalizationResources.Get("ErrorCaption");
        internal static string ImportToDeviceCaption => LocalizationResources.Get("ImportToDeviceCaption");
        internal static string ImportedContactsMessage => LocalizationResources.Get("ImportedContactsMessage");
        internal static string InitializingMessage => LocalizationResources.Get("InitializingMessage");
        internal static string LoadingOfContactsFailedMessage => LocalizationResources.Get("LoadingOfContactsFailedMessage");
        internal static string NoContactsCaption => LocalizationResources.Get("NoContactsCaption");
        internal static string NoContactsInSelectedBackupMessage => LocalizationResources.Get("NoContactsInSelectedBackupMessage");
        internal static string NoContactsInSelectedCsvFileMessage => LocalizationResources.Get("NoContactsInSelectedCsvFileMessage");
        internal static string NoContactsInSelectedFileMessage => LocalizationResources.Get("NoContactsInSelectedFileMessage");
        internal static string NoDeviceConnectedMessage => LocalizationResources.Get("NoDeviceConnectedMessage");
        internal static string OK => LocalizationResources.Get("OK");
        internal static string ReadiingDataMessage => LocalizationResources.Get("ReadiingDataMessage");
        internal static string SelectedFileNotValid => LocalizationResources.Get("SelectedFileNotValid");
    }
}

namespace was.droidtransfer.settings.internationalization
{
    using was.droidtransfer.features.contacts.Properties;

    /// <summary>Texts of the selection page in its Add mode.</summary>
    internal static class ContactsStrings
    {
        /// <summary>
        /// This class is in another namespace but still reads this assembly's Localization table
        /// through LocalizationResources. Its keys must therefore be entries of that same .resx.
        /// </summary>
        internal static string BackupCreateButton => LocalizationResources.Get("BackupCreateButton");
        internal static string BackupRestoreSearch => LocalizationResources.Get("BackupRestoreSearch");
        internal static string BackupRestoreSubtitle => LocalizationResources.Get("BackupRestoreSubtitle");
        internal static string BackupRestoreTitle => LocalizationResources.Get("BackupRestoreTitle");
    }

    internal static class Strings
    {
        /// <summary>
        /// Read from this assembly's Localization table, like every other property here.
        /// </summary>
        internal static string ButtonAll => LocalizationResources.Get("ButtonAll");
    }
}

namespace was.droidtransfer.features.contacts.export
{
    using was.droidtransfer.features.contacts.Properties;

    /// <summary>
    /// S054 holds composite format placeholders. A translation that drops or renumbers {0} or {1}
    /// changes the progress title. One that adds {2} would throw FormatException when it is
    /// formatted with two arguments.
    /// </summary>
    internal static class DataResources
    {
        /// <summary>Progress title of the vCard export: {0} = contacts done, {1} = all contacts.</summary>
        internal static string S054 => LocalizationResources.Get("S054");
    }
}
