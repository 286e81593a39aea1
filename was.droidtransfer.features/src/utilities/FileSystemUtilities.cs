/*
 * Builds file and directory names that the local filesystem accepts and that do not clash with
 * existing entries, and maps between media file extensions and MIME types. GetSafeFileName is the
 * base sanitiser: the two unique-name helpers call it first, then probe the filesystem with a
 * rising numeric suffix until a free name turns up. GetSafeSavePath shortens the directory and
 * filename to fit length limits, then falls back to GetUniqueSafeFileName when overwriting is not
 * allowed. RemoveIllegalChars cleans a whole path segment by segment instead. Every method is
 * static and no state is shared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace was.droidtransfer.features.utilities;

public class FileSystemUtilities
{
    /// <summary>The extension of a vCard file.</summary>
    public const string VCfExtension = ".vcf";

    /// <summary>
    /// Remove characters which are illegal on the filesystem https://docs.microsoft.com/en-us/dotnet/api/system.io.path.getinvalidpathchars
    /// </summary>
    /// <param name="original">The original names</param>
    /// <returns>The new name</returns>
    public static string RemoveIllegalChars(string original)
    {
        // A null input returns null, while an empty string comes back as an empty string because
        // Split yields one empty part.
        if (original == null)
        {
            return null;
        }

        // Each segment is cleaned on its own because the separator is itself in
        // GetInvalidFileNameChars and would otherwise be replaced.
        var pathParts = original.Split(Path.DirectorySeparatorChar);
        var newPathParts = new LinkedList<string>();
        foreach (var part in pathParts)
        {
            var newPart = part;
            // The list includes '.', so dots become spaces in every segment, extensions included:
            // "a.txt" becomes "a txt".
            var invalidChars = new List<char>(Path.GetInvalidPathChars())
            {
                '.'
            };
            invalidChars.AddRange(Path.GetInvalidFileNameChars());
            // ':' is spared only in the first segment of a multi-segment path, since newPathParts
            // is still empty there, so a drive prefix such as "C:" survives; a single-segment
            // input has its ':' replaced.
            foreach (var invalidChar in invalidChars
                         .Where(invalidChar =>
                             newPathParts.Count != 0 || invalidChar != ':' || pathParts.Length <= 1))
            {
                newPart = newPart.Replace(invalidChar, ' ');
            }

            // Trimming drops spaces left at the ends by replacement, so ".hidden" becomes
            // "hidden".
            newPart = newPart.Trim();
            newPathParts.AddLast(newPart);
        }

        var newPath = "";
        foreach (var part in newPathParts)
        {
            // The separator is added only once newPath is non-empty, so a leading empty segment
            // yields no leading separator: "/a/b" becomes "a/b".
            if (newPath != "")
            {
                newPath += Path.DirectorySeparatorChar;
            }

            newPath += part.Trim();
        }

        return newPath;
    }

    /// <summary>
    /// Remove illegal characters from filename
    /// </summary>
    /// <param name="unsafeName">the original name that comes from an external source</param>
    /// <returns>A safe filename</returns>
    public static string GetSafeFileName(string unsafeName)
    {
        // Blank input gives "-" so callers always get a non-empty name.
        if (string.IsNullOrWhiteSpace(unsafeName))
        {
            return "-";
        }

        var sb =  new StringBuilder(unsafeName);

        // Invalid characters become '_' and dots are kept, so the extension stays intact.
        foreach (var c in Path.GetInvalidFileNameChars())
        {
            sb.Replace(c, '_');
        }

        return sb.ToString().Trim();
    }

    /// <summary>
    /// Returns only the name, not a full path; with a blank directory the intended name comes back
    /// unsanitised.
    /// </summary>
    public static string GetUniqueSafeFileName(string intendedName, string directory)
    {
        if (string.IsNullOrWhiteSpace(directory))
        {
            return intendedName;
        }

        // Trailing separators are removed so the probe paths below contain exactly one separator
        // before the name.
        directory = directory.TrimEnd(Path.DirectorySeparatorChar);
        var counter = 1;

        if (string.IsNullOrWhiteSpace(intendedName))
        {
            // With a blank name, numbers from 1 upward are tried through a format string filled
            // with the directory, separator and counter, and the first number with no existing
            // file is returned.
            while (File.Exists(string.Format(ResourceStrings.cxg(12747), directory, Path.DirectorySeparatorChar, counter)))
            {
                counter++;
            }

            return counter.ToString();
        }

        var safeName = GetSafeFileName(intendedName);

        if (!File.Exists(Path.Combine(directory, safeName)))
        {
            return safeName;
        }

        // If "photo.jpg" exists, "photo-1.jpg", "photo-2.jpg" and so on are tried, with the suffix
        // placed before the extension.
        var bareName = Path.GetFileNameWithoutExtension(safeName);
        var extension = Path.GetExtension(safeName) ?? "";

        while (File.Exists($"{directory}{Path.DirectorySeparatorChar}{bareName}-{counter}{extension}"))
        {
            counter++;
        }

        return $"{bareName}-{counter}{extension}";
    }
    
    public static string GetSafeSavePath(string directory, string filename, bool allowOverwrite)
    {
        var cleanFilename = GetSafeFileName(filename.Trim());
        // Add padding for the extension
        var extension = Path.GetExtension(cleanFilename) ?? string.Empty;      
        // The reserve is at least 5 characters: for ".jpg", padding is 5 and maxPath is 235.
        var padding = Math.Max(extension.Length, 5);
        var maxPath = 240 - padding;
        if (directory.Length > maxPath)
        {
            var directoryParts = directory.Split(Path.DirectorySeparatorChar);
            // Trailing directory segments are dropped one at a time, with i as the count of
            // segments kept, until the joined prefix fits; the throw is reached only when even the
            // empty prefix exceeds maxPath.
            for (var i = directoryParts.Length - 1; i >= 0; i--)
            {
                var tryDirectory = string.Join(Path.DirectorySeparatorChar, directoryParts.Take(i));
                if (tryDirectory.Length <= maxPath)
                {
                    directory = tryDirectory;
                    break;
                }

                if (i == 0)
                {
                    throw new InvalidOperationException("Directory path too long");
                }
            }
        }

        // max path length is 255 for directory + filename, less a margin for the separator
        var maxFilenameLength = 255 - 7 - directory.Length - padding;
        // With a 100-character directory and padding 5, the limit is 143, so a 200-character name
        // is cut to 139 characters plus ".jpg".
        if (cleanFilename.Length > maxFilenameLength)
        {  
            cleanFilename = cleanFilename.Substring(0, maxFilenameLength - extension.Length).TrimEnd() + extension;
        }

        var savePath = Path.Combine(directory, cleanFilename);
        if (allowOverwrite)
        {
            return savePath;
        }

        // On a collision the name is replaced by a counter-suffixed one in the same directory, and
        // a result over 255 characters throws.
        if (File.Exists(savePath))
        {
            savePath = Path.Combine(directory, GetUniqueSafeFileName(Path.GetFileName(savePath), directory));
            if (savePath.Length > 255)
            {
                throw new InvalidOperationException("Path too long");
            }
        }
        
        return savePath;
    }

    /// <summary>
    /// Same scheme as GetUniqueSafeFileName but probes directories, and the suffix goes after the
    /// whole name: "Photos" becomes "Photos-1".
    /// </summary>
    public static string GetUniqueSafeDirectoryName(string intendedName, string directory)
    {
        if (string.IsNullOrWhiteSpace(directory))
        {
            return intendedName;
        }

        directory = directory.TrimEnd(Path.DirectorySeparatorChar);
        var counter = 1;

        if (string.IsNullOrWhiteSpace(intendedName))
        {
            // A blank name yields the first free number, "1", "2" and so on.
            while (Directory.Exists($"{directory}{Path.DirectorySeparatorChar}{counter}"))
            {
                counter++;
            }

            return counter.ToString();
        }

        var safeName = GetSafeFileName(intendedName);

        if (!Directory.Exists(Path.Combine(directory, safeName)))
        {
            return safeName;
        }

        while (Directory.Exists($"{directory}{Path.DirectorySeparatorChar}{safeName}-{counter}"))
        {
            counter++;
        }

        return $"{safeName}-{counter}";
    }

    public static void SetCreationDate(string path, DateTime date)
    {
        // An empty path or the default DateTime is treated as nothing to set.
        if (string.IsNullOrEmpty(path) || date == default)
        {
            return;
        }

        var fileInfo = new FileInfo(path);
        if (!fileInfo.Exists)
        {
            return;
        }

        // Setting the creation time is best effort; any failure leaves the file unchanged.
        try
        {
            fileInfo.CreationTime = date;
        }
        catch (Exception)
        {
            // ignored
        }
    }

    public static string GetMediaMimeType(string mediaPath)
    {
        // Lowercasing makes the lookup case-insensitive; "unknown" is used only when the extension
        // is null.
        var ext = Path.GetExtension(mediaPath)?.ToLower() ?? "unknown";
        
        // Unlisted extensions get a resource prefix joined with the extension minus its dot.
        return ext switch
        {
            ".aa" => "audio/audible",
            ".aac" => "audio/aac",
            ".avi" => "video/x-msvideo",
            ".aud" => "audio/x-aud",
            ".bmp" => "image/bmp",
            ".gif" => "image/gif",
            ".ico" => "image/x-icon",
            ".f4a" => "audio/f4a",
            ".f4p" => "audio/f4p",
            ".f4v" => "video/f4v",
            ".flac" => "audio/flac",
            ".jpeg" => "image/jpeg",
            ".jpg" => "image/jpeg",
            ".m2ts" => "video/mp2t",
            ".m4a" => "audio/mp4",
            ".m4p" => "audio/m4p",
            ".m4r" => "audio/m4r",
            ".m4v" => "video/m4v",
            ".mid" => "audio/mid",
            ".mkv" => "video/x-matroska",
            ".mp3" => "audio/mp3",
            ".mp4" => "video/mp4",
            ".mpeg" => "audio/mpeg",
            ".oga" => "audio/ogg",
            ".ogg" => "audio/ogg",
            ".ogv" => "video/ogg",
            ".png" => "image/png",
            ".rm" => "application/vnd.rn-realmedia",
            _ => ResourceStrings.cxg(26868) + ext.TrimStart('.'),
        };
    }

    public static string GetExtensionForMimeType(string mimeType)
    {
        // The match is exact and case-sensitive; any unlisted or null type gives ".bin", and both
        // "video/mp4" and "audio/mp4" give ".mp4".
        var ext = mimeType switch
        {
            "image/jpeg" => ".jpg",
            "image/png" => ".png",
            "image/gif" => ".gif",
            "image/heic" => ".heic",
            "image/webp" => ".webp",
            "video/mp4" => ".mp4",
            "video/mpeg" => ".mpeg",
            "audio/mpeg" => ".mp3",
            "audio/mp4" => ".mp4",
            "audio/wav" => ".wav",
            "video/quicktime" => ".mov",
            "video/mp2t" => ".mp2t",
            "video/m4v" => ".m4v",
            _ => ".bin"
        };

        return ext;
    }
}
