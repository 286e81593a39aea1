using Microsoft.Win32;
using System;
using System.IO;

namespace was.droidtransfer.features.music.sync
{
    /// <summary>
    /// Helper to locate and run the iTunes admin helper tool
    /// </summary>
    internal static class ToolLocator
    {
        /// <summary>
        /// Locate and run the iTunes admin helper tool (only once)
        /// </summary>
        /// <returns>Whether the tool was started</returns>
        public static bool TryFindToolPath(out string iTunesMusicPath)
        {
            iTunesMusicPath = "";
            // Runs at most once per process; later calls return false at once with an empty
            // message.
            if (hasChecked) return false;
            hasChecked = true;
            var psToolPath = Environment.GetEnvironmentVariable("LOCALAPPDATA");
            // LOCALAPPDATA is tried first; APPDATA is used only when it is missing or empty.
            if (!string.IsNullOrEmpty(psToolPath))
            {
                return RunTool(Path.Combine(psToolPath, "DroidTransfer", "itunes-admin-wrapper.exe"), out iTunesMusicPath);
            }

            psToolPath = Environment.GetEnvironmentVariable("APPDATA");
            if (psToolPath != null && psToolPath.Length > 0)
            {
                return RunTool(Path.Combine(psToolPath, "DroidTransfer", "itunes-admin-wrapper.exe"), out iTunesMusicPath);
            }
            // On failure the out value holds an error message, not a path.
            iTunesMusicPath = "Failed to get either LOCALAPPDATA or APPDATA, not sure where to even look for iTunes";
            return false;
        }

        /// <summary>
        /// Run the helper tool elevated
        /// </summary>
        /// <param name="exePath">path to the tool exe</param>
        /// <param name="iTunesMusicPath">error details on failure</param>
        /// <returns>Whether the tool was started</returns>
        private static bool RunTool(string exePath, out string iTunesMusicPath)
        {
            iTunesMusicPath = "";
            try
            {
                using var process = new System.Diagnostics.Process
                {
                    StartInfo =
                    {
                        UseShellExecute = true,
                        Verb = "runAs",
                        FileName = exePath,
                        Arguments = "location",
                    },
                };
                process.Start();
                // Waits up to 15 seconds; a timeout still counts as a successful start.
                process.WaitForExit(15000);
            }
            catch (Exception e)
            {
                // On failure the out value holds the exception text.
                iTunesMusicPath += e.ToString();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Whether the lookup has already run
        /// </summary>
        private static bool hasChecked = false;
    }
}
