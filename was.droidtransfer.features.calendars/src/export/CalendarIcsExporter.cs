using Ical.Net;
using Ical.Net.Serialization;
using System.Text;
using was.azure.applicationinsights;
using was.droidtransfer.features.utilities;

namespace was.droidtransfer.features.calendars.export
{
    /// <summary>
    /// Writes the calendar as a standard calendar file named after its NAME property, or
    /// Calendar.ics when that property is absent.
    /// </summary>
    internal class CalendarIcsExporter : ICalendarExporter
    {
        /// <summary>
        /// Exports the provided calendar to an ICS file in the specified directory.
        /// </summary>
        /// <param name="calendar">The calendar to export</param>
        /// <param name="directoryPath">The destination directory path</param>
        /// <returns>True if successful, false if an error occurred</returns>
        public bool Export(Calendar calendar, string directoryPath)
        {
            if (string.IsNullOrWhiteSpace(directoryPath))
            {
                return false;
            }

            try
            {
                CalendarSerializer serializer = new CalendarSerializer();

                // GetSafeSavePath below replaces the characters a file name can't hold.
                string fileName = calendar.Properties["NAME"] != null
                    ? $"{calendar.Properties["NAME"]?.Value}.ics"
                    : "Calendar.ics";

                // The overwrite setting decides whether an existing file is replaced or a
                // different free name is returned.
                string savePath = FileSystemUtilities.GetSafeSavePath(directoryPath, fileName, was.droidtransfer.features.settings.SettingsCopyToPCPage.OverwriteExistingFiles);

                // Delete existing file if needed
                if (System.IO.File.Exists(savePath))
                {
                    System.IO.File.Delete(savePath);
                }

                // Ensure target directory exists
                string savePathDir = System.IO.Path.GetDirectoryName(savePath);
                if (savePathDir != null && !System.IO.Directory.Exists(savePathDir))
                {
                    System.IO.Directory.CreateDirectory(savePathDir);
                }

                // Write calendar to file
                using (System.IO.FileStream icsOutputStream = new System.IO.FileStream(savePath, System.IO.FileMode.Create))
                {
                    // Encoding.Default is UTF-8 on .NET 8.
                    serializer.Serialize(calendar, icsOutputStream, Encoding.Default);
                    icsOutputStream.Flush();
                    icsOutputStream.Close();
                }
                return true;
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException(ex);
                return false;
            }
        }
    }
}
