/*
 * Names the three file formats offered for exporting call logs.
 */
using Windows.UI.ViewManagement;

namespace was.droidtransfer.features.calllogs.export;

public enum CallLogExportFormat
{
    HTML = 0,
    PDF = 1,
    CSV = 2
}
