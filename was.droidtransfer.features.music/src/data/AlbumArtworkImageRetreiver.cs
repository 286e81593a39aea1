/*
 * Caches album artwork fetched from a connected Android device as files under the user's
 * application-data folder, one file per artist and album. FetchArtworkAsync first builds a
 * sanitized cache path and returns it if the file already exists. Otherwise it asks the device for
 * the image bytes, checks their header, writes them to that path and starts a background recount
 * of the cache size. That count is stored in a file named "size" in the cache root. One shared
 * instance is exposed through Instance.
 */
using was.android.communication.client;
using was.android.connect.common;
using was.android.connect.common.media;
using was.azure.applicationinsights;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace was.droidtransfer.features.music.data;

public class AlbumArtworkImageRetreiver
{
    /// <summary>
    /// Built during type initialization, so the cache folder is created and the first size count
    /// started at that point.
    /// </summary>
    private static readonly AlbumArtworkImageRetreiver instance = new AlbumArtworkImageRetreiver();

    private readonly string rootCacheFolder;

    /// <summary>
    /// The union of both invalid-character sets; PathSanitize replaces any of these in an artist or
    /// album name with a space.
    /// </summary>
    private static readonly HashSet<char> InvalidChars = new HashSet<char>(Path.GetInvalidPathChars().Union(Path.GetInvalidFileNameChars()));

    public static AlbumArtworkImageRetreiver Instance => instance;

    public AlbumArtworkImageRetreiver()
    {
        rootCacheFolder = CreateCacheFolder();
        // Starts a background size count and returns at once without waiting for it.
        GetUsedCacheSize();
    }

    private static string CreateCacheFolder()
    {
        string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DroidTransfer", "ImageCache");
        // A failure to create the folder is only logged and the path is returned anyway;
        // GetUsedCacheSize checks that the folder exists, and FetchArtworkAsync creates the
        // folders it writes into.
        try
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }
        catch (Exception ex)
        {
            ApplicationInsights.TrackException(ex, null);
        }
        return path;
    }

    internal async Task<string?> FetchArtworkAsync(AudioMediaEntry entry, AndroidClient client)
    {
        if (entry == null)
        {
            return null;
        }
        // Stays null when the artist or album is missing, and that ends the call before the device
        // is contacted.
        string path = null;
        try
        {
            if (entry.Artist != null && entry.Album != null)
            {
                // The path is root\artist\album with no extension; for example, artist "AC/DC" and
                // album "Back In Black" give ...\ImageCache\ac dc\back in black.
                path = InternalGetAlbumArtImagePath(entry);
                if (File.Exists(path))
                {
                    return path;
                }
            }
        }
        catch (Exception)
        {
        }
        if (path == null)
        {
            return null;
        }
        try
        {
            // The device picks the image by the entry's id and its internal flag, and the request
            // waits up to five seconds for a reply.
            object[] parameters = new object[2] { entry.Id, entry.IsInternal };
            AndroidRequest request2 = new AndroidRequest("GetAlbumArt", parameters);
            AndroidResponse response = await client.SendAsync(request2, new RequestMode(RequestLevel.WithResponse, TimeSpan.FromSeconds(5.0)));
            // Anything but a byte array of at least 16 bytes whose first 12 bytes pass IsImage is
            // rejected, so nothing is written to the cache for it.
            if (response?.responseObject == null || !(response.responseObject is byte[] data) || data.Length < 16 || !IsImage(data.AsSpan(0, 12)))
            {
                return null;
            }
            using MemoryStream ms = new MemoryStream(data, writable: false);
            try
            {
                // The artist folder may not exist yet, and CreateDirectory also builds any missing
                // parent folders.
                string directoryName = Path.GetDirectoryName(path);
                if (directoryName != null)
                {
                    if (!Directory.Exists(directoryName))
                    {
                        Directory.CreateDirectory(directoryName);
                    }
                    // FileMode.Create replaces any existing file at this path.
                    using (FileStream file = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
                    {
                        ms.WriteTo(file);
                    }
                    // Recounts after each write so that the stored size includes the new file.
                    GetUsedCacheSize();
                }
            }
            catch (Exception exception)
            {
                ApplicationInsights.TrackException(exception, null);
            }
            return path;
        }
        catch (Exception exception)
        {
            // Errors from the request or from checking the reply are logged and reported to the
            // caller as no artwork.
            ApplicationInsights.TrackException(exception, null);
            return null;
        }
    }

    private string InternalGetAlbumArtImagePath(AudioMediaEntry entry)
    {
        return Path.Combine(rootCacheFolder, PathSanitize(entry.Artist), PathSanitize(entry.Album));
    }

    private static string PathSanitize(string text)
    {
        // Blank names become an empty segment, which Path.Combine skips, so a blank artist puts
        // the album file directly in the cache root.
        if (string.IsNullOrWhiteSpace(text))
        {
            return "";
        }
        System.Text.StringBuilder builder = new System.Text.StringBuilder(text.Length);
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            // Lower-casing makes names that differ only in case share one cache file.
            builder.Append(InvalidChars.Contains(c) ? ' ' : char.ToLower(c));
        }
        return builder.ToString();
    }

    /// <summary>
    /// Compares the leading bytes with fixed header patterns, chosen by the first byte; any other
    /// first byte returns false. Callers pass exactly 12 bytes, which the zero-byte case needs
    /// because it reads indexes 4 to 11.
    /// </summary>
    private static bool IsImage(ReadOnlySpan<byte> headerBytes)
    {
        switch (headerBytes[0])
        {
            case 255:
                return headerBytes[1] == 216 && headerBytes[2] == byte.MaxValue && headerBytes[3] > 223 && headerBytes[3] < 240;
            case 71:
                return headerBytes[1] == 73 && headerBytes[2] == 70;
            case 73:
                return headerBytes[1] == 73 && headerBytes[2] == 42 && headerBytes[3] == 0;
            case 66:
                return headerBytes[1] == 77;
            case 77:
                return headerBytes[1] == 77 && headerBytes[2] == 0 && headerBytes[3] == 42;
            case 0:
                return headerBytes[4] == 102 && headerBytes[5] == 116 && headerBytes[6] == 121 && headerBytes[7] == 112 && headerBytes[8] == 104 && headerBytes[9] == 101 && headerBytes[10] == 105 && headerBytes[11] == 99;
            case 137:
                return headerBytes[1] == 80 && headerBytes[2] == 78 && headerBytes[3] == 71;
            default:
                return false;
        }
    }

    private void GetUsedCacheSize()
    {
        try
        {
            if (!Directory.Exists(rootCacheFolder))
            {
                return;
            }
            // The recursive scan runs on a thread-pool task so the caller is not blocked. Its
            // total includes the size file itself and is written as decimal text.
            Task.Run(delegate
            {
                long cacheFolderSize = RecursiveGetFolderSize(rootCacheFolder);
                using FileStream stream = new FileStream(Path.Combine(rootCacheFolder, "size"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
                using StreamWriter streamWriter = new StreamWriter(stream);
                streamWriter.Write(cacheFolderSize);
            });
        }
        catch (Exception)
        {
        }
    }

    private static long RecursiveGetFolderSize(string path)
    {
        if (!Directory.Exists(path))
        {
            return 0L;
        }
        long size = 0L;
        DirectoryInfo info = new DirectoryInfo(path);
        FileSystemInfo[] fileSystemInfos = info.GetFileSystemInfos();
        foreach (FileSystemInfo fileSystemInfo in fileSystemInfos)
        {
            // Each file adds its length and each subdirectory adds its own recursive total.
            size += ((!(fileSystemInfo is DirectoryInfo)) ? ((FileInfo)fileSystemInfo).Length : RecursiveGetFolderSize(fileSystemInfo.FullName));
        }
        return size;
    }
}
