using System;
using System.IO;
using Windows.Storage;

namespace was.droidtransfer.features.data;

/// <summary>
/// Tells the app's temporary files from the user's, so only files the app made are deleted.
/// </summary>
public static class FileHandler
{
    /// <summary>
    /// True when the path lies in the process's temp folder or the package's temporary folder
    /// (ApplicationData needs a package; without one only the process's temp folder counts).
    /// </summary>
    public static bool IsTempFilePath(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return false;
        }

        var fullPath = Path.GetFullPath(path);
        if (IsUnder(fullPath, Path.GetTempPath()))
        {
            return true;
        }

        try
        {
            return IsUnder(fullPath, ApplicationData.Current.TemporaryFolder.Path);
        }
        catch (Exception)
        {
            return false;
        }
    }

    private static bool IsUnder(string fullPath, string folder) =>
        !string.IsNullOrEmpty(folder) &&
        fullPath.StartsWith(Path.TrimEndingDirectorySeparator(Path.GetFullPath(folder)) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
}
