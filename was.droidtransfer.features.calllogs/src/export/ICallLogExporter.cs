/*
 * Declares an exporter contract: an extension string, plus an asynchronous export of a CallLog to
 * a file path with options that yields a Boolean.
 */
using System;
using System.Threading.Tasks;
using was.droidtransfer.features.calllogs.data;

namespace was.droidtransfer.features.calllogs.export;

internal interface ICallLogExporter
{
    String FileExtension { get; }

    Task<Boolean> ExportAsync(CallLog callLogs, String filePath, CallLogExportOptions exportConfig);
}
