/*
 * Deletes every .vcf file under a directory tree on a worker thread while a progress bar and
 * percentage text in the dialog report the work. It then hides the dialog and removes the
 * directory itself. Task.Run keeps the deletion off the UI thread, so each control update is
 * posted through DispatcherQueue. Progress updates are throttled to at most about one per half
 * second, and errors from single files or from the final directory delete are ignored.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.IO;
using System.Threading.Tasks;

namespace was.droidtransfer.features.dialogs
{
    public sealed partial class DeletingBackupContentDialog : ContentDialog
    {
        public DeletingBackupContentDialog()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The XamlRoot is set before the XAML loads, so the dialog can be shown in the window that
        /// owns that root.
        /// </summary>
        public DeletingBackupContentDialog(XamlRoot root)
        {
            XamlRoot = root;
            this.InitializeComponent();
        }

        public async Task DeleteBackupAsync(string directory)
        {
            await Task.Run(delegate ()
            {
                string[] filenames = Directory.GetFiles(directory, "*.vcf", SearchOption.AllDirectories);
                int count = filenames.Length;
                DispatcherQueue.TryEnqueue(delegate ()
                {
                    progressBar.Value = 0;
                    progressBar.Minimum = 0;
                    progressBar.Maximum = count;
                    progressBar.IsIndeterminate = false;
                });
                var now = DateTime.UtcNow;
                // i counts files handled so far, and files are taken from the end of the array:
                // with count 4, i = 1 deletes filenames[3] and i = 4 deletes filenames[0].
                for (int i = 1; i <= count; i++)
                {
                    string filename = filenames[count - i];
                    if (DateTime.UtcNow - now > TimeSpan.FromMilliseconds(500))
                    {
                        now = DateTime.UtcNow;
                        DispatcherQueue.TryEnqueue(delegate ()
                        {
                            progressBar.Value = i;
                            // For example, i = 3 and count = 8 gives "37.5 %".
                            progressText.Text = $"{(double)i / (double)count * 100:0.0} %";
                        });
                    }
                    try
                    {
                        File.Delete(filename);
                    }
                    catch (Exception)
                    {
                    }
                }
                try
                {
                    // The hide is queued before the recursive delete runs, so the dialog can close
                    // while folders and any non-.vcf files are still being removed.
                    DispatcherQueue.TryEnqueue(delegate ()
                    {
                        progressBar.Value = progressBar.Maximum;
                        progressText.Text = "100 %";
                        Hide();
                    });
                    Directory.Delete(directory, true);
                }
                catch (Exception)
                {
                }
            });
        }
    }
}
