/*
 * Declares exporting one message thread to an output path, with a default method that exports a
 * list of threads one after another.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using was.android.communication.client;
using was.droidtransfer.features.messaging.data;

namespace was.droidtransfer.features.messaging.export
{   
    internal interface IMessageExporter
    {
        Task<string> ExportAsync(MessageThread thread, MessagingExportOptions options, CancellationToken cancellationToken = default);

        /// <summary>
        /// Awaits each thread in order and returns the latest non-null path, so an empty list, or
        /// one where every export returns null, yields null.
        /// </summary>
        public async Task<string> ExportAsync(List<MessageThread> threads, MessagingExportOptions options, CancellationToken cancellationToken = default)
        {
            string lastOutputFile = null;
            
            foreach (var thread in threads)
            {
                var outputFile = await ExportAsync(thread, options, cancellationToken);
                
                if (outputFile != null)
                    lastOutputFile = outputFile;
            }
            
            return lastOutputFile;
        }
    }
}
