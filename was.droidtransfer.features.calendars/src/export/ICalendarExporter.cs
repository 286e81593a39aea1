/*
 * Declares an exporter contract taking an Ical.Net calendar and a file path, returning a bool.
 */
using Ical.Net;

namespace was.droidtransfer.features.calendars.export;

internal interface ICalendarExporter
{
   bool Export(Calendar calendar, string file);
}
