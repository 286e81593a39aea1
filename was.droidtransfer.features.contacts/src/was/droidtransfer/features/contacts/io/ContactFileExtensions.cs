using System;
using System.Collections.Generic;
using System.Linq;

namespace was.droidtransfer.features.contacts.io
{
    /// <summary>
    /// ref:
    /// https://stackoverflow.com/questions/14127405/what-are-the-file-types-for-iphone-contact-files
    /// </summary>
    public static class ContactFileExtensions
    {
        /// <summary>
        /// Extensions are stored lower-case with the leading dot, and the IsSupported checks
        /// lower-case their input before matching, so ".VCF" matches but "vcf" without a dot does
        /// not.
        /// </summary>
        private static readonly string[] _vCardExtensions = [".vcf", ".vcard"];
        /// <summary>
        /// Each group is its own array so one check can test a single format while Extensions joins
        /// all three; a new extension must go into exactly one group.
        /// </summary>
        private static readonly string[] _csvExtensions = [".csv"];
        /// <summary>
        /// Null, empty or whitespace input is rejected up front, so the checks return false there
        /// and never call ToLower on null.
        /// </summary>
        private static readonly string[] _backupExtensions = [".wscb"];

        /// <summary>
        /// Gets all supported extensions.
        /// </summary>
        public static IEnumerable<string> Extensions =>
            _vCardExtensions.Concat(_csvExtensions).Concat(_backupExtensions);

        /// <summary>
        /// Gets vCard extensions.
        /// </summary>
        public static IEnumerable<string> VCardExtensions => _vCardExtensions;

        /// <summary>
        /// Gets CSV extensions.
        /// </summary>
        public static IEnumerable<string> CSVExtensions => _csvExtensions;

        /// <summary>
        /// Gets backup extensions.
        /// </summary>
        public static IEnumerable<string> BackupExtensions => _backupExtensions;

        /// <summary>
        /// Checks if an extension is supported.
        /// </summary>
        public static bool IsSupportedExtension(string? extension) =>
            !string.IsNullOrWhiteSpace(extension) && Extensions.Contains(extension.ToLower());

        /// <summary>
        /// Checks if an extension is a supported vCard extension.
        /// </summary>
        public static bool IsSupportedVCardExtension(string? extension) =>
            !string.IsNullOrWhiteSpace(extension) && _vCardExtensions.Contains(extension.ToLower());

        /// <summary>
        /// Checks if an extension is a supported CSV extension.
        /// </summary>
        public static bool IsSupportedCSVExtension(string? extension) =>
            !string.IsNullOrWhiteSpace(extension) && _csvExtensions.Contains(extension.ToLower());

        /// <summary>
        /// Checks if an extension is a supported backup extension.
        /// </summary>
        public static bool IsSupportedBackupExtension(string? extension) =>
            !string.IsNullOrWhiteSpace(extension) && _backupExtensions.Contains(extension.ToLower());
    }
}
