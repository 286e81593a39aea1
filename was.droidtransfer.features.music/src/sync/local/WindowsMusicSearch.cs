/*
 * Queries the Windows Search index for music files under a folder and reports each one as a
 * WindowsMusicItem through a callback. GetMusicTracksAsync opens an OLE DB connection, runs the
 * SQL built by GenerateQuery and hands the reader to FetchTracksFromReaderAsync. If the query
 * returns no rows, it reads the folder through Windows.Storage with
 * FetchTracksWithWindowsStorageAsync instead. Both readers normalize paths, move the album artist
 * into an empty track artist, fall back to the file name for a title, and skip a file whose
 * processing throws, except on cancellation. Items are pushed one at a time and nothing is
 * returned.
 */
using System;
using System.Data.Common;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.Search;

namespace was.droidtransfer.features.music.sync.local;

public static class WindowsMusicSearch
{
    private const string Provider = "Provider=Search.CollatorDSO;Extended Properties=\"Application=Windows\"";
    /// <summary>
    /// The query builds its extension filter from this list, and the storage fallback filters with
    /// it too. Entries are lowercase with a leading dot, so they match file.FileType after ToLower.
    /// </summary>
    public static readonly string[] SupportedExtensions = [".mp3", ".m4a", ".flac"];

    /// <summary>
    /// Retrieves music tracks from a Windows Search folder path via the WDS OLE DB provider.
    /// </summary>
    public static async Task GetMusicTracksAsync(string path, Action<WindowsMusicItem>? resultHandler, CancellationToken cancellationToken)
    {
        using OleDbConnection conn = new(Provider);

        try
        {
            await conn.OpenAsync(cancellationToken);

            using OleDbCommand cmd = new(GenerateQuery(path), conn);
            using DbDataReader reader = await cmd.ExecuteReaderAsync(cancellationToken);

            // The exception is held rather than thrown here so the reader is closed before it
            // propagates. ExceptionDispatchInfo then rethrows it with its original stack trace.
            Exception? exception = null;
            try
            {
                // An empty result from the index sends the call to direct folder enumeration. Any
                // rows at all keep it on the index path only.
                if (reader.HasRows)
                {
                    await FetchTracksFromReaderAsync(reader, resultHandler, cancellationToken);
                }
                else
                {
                    await FetchTracksWithWindowsStorageAsync(path, resultHandler, cancellationToken);
                }
            }
            catch (Exception ex)
            {
                exception = ex;
            }

            await reader.CloseAsync();

            if (exception != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(exception).Throw();
            }
        }
        finally
        {
            // This runs even when opening the connection or running the query throws.
            await conn.CloseAsync();
        }
    }

    private static string GenerateQuery(string path)
    {
        // Each extension produces its own System.FileExtension condition, joined with OR. Single quotes
        // in the path are doubled so a folder name with an apostrophe stays inside the SCOPE
        // literal.
        return $"""
        SELECT System.ItemPathDisplay, System.Music.Artist, System.Music.AlbumArtist, System.Music.AlbumTitle,
               System.Title, System.Music.TrackNumber, System.Size
        FROM SYSTEMINDEX
        WHERE SCOPE = '{path.Replace("'", "''")}'
          AND ({string.Join(" OR ", SupportedExtensions.Select(e => $"System.FileExtension = '{e}'"))})
        """;
    }

    /// <summary>
    /// Columns are read by ordinal in the order of the SELECT list in GenerateQuery: 0 path, 1
    /// artist, 2 album artist, 3 album, 4 title, 5 track number, 6 size. Reordering that list
    /// breaks these reads.
    /// </summary>
    private static async Task FetchTracksFromReaderAsync(DbDataReader reader, Action<WindowsMusicItem>? resultHandler, CancellationToken cancellationToken)
    {
        while (await reader.ReadAsync(cancellationToken))
        {
            try
            {
                if (await reader.IsDBNullAsync(0, cancellationToken)) 
                {
                    continue;
                }
                
                if (reader[0] is not string trackPath || string.IsNullOrWhiteSpace(trackPath)) 
                {
                    continue;
                }

                // Slashes become backslashes before the prefix check, so "file:C:/Music/a.mp3"
                // turns into "C:\Music\a.mp3" once its first five characters are dropped.
                trackPath = trackPath.Replace('/', '\\');

                if (trackPath.StartsWith(@"file:", StringComparison.OrdinalIgnoreCase))
                {
                    trackPath = trackPath[5..];
                }

                string? trackArtist = null;
                if (!await reader.IsDBNullAsync(1, cancellationToken)) 
                {
                    // Only a string array is accepted for the track artist; a plain string value
                    // leaves it null. For example, ["A","B","C"] becomes "A, B and C", and an
                    // empty array stays null.
                    if (reader[1] is string[] trackArtists)
                    {
                        if (trackArtists.Length == 1)
                        {
                            trackArtist = trackArtists[0];
                        }
                        else if (trackArtists.Length == 2)
                        {
                            trackArtist = $"{trackArtists[0]} and {trackArtists[1]}";
                        }
                        else if (trackArtists.Length > 2)
                        {
                            trackArtist = $"{string.Join(", ", trackArtists.Take(trackArtists.Length - 1))} and {trackArtists[^1]}";
                        }
                    }
                }

                string? albumArtist = null;
                if (!await reader.IsDBNullAsync(2, cancellationToken)) 
                {
                     if (reader[2] is string[] artists)
                     {
                        if (artists.Length == 1)
                        {
                            albumArtist = artists[0];
                        }
                        else if (artists.Length == 2)
                        {
                            albumArtist = $"{artists[0]} and {artists[1]}";
                        }
                        else if (artists.Length > 2)
                        {
                            albumArtist = $"{string.Join(", ", artists.Take(artists.Length - 1))} and {artists[^1]}";
                        }
                     }
                     else if (reader[2] is string artist)
                     {
                         albumArtist = artist;
                     }
                }

                // With no track artist, the album artist takes its place and is cleared, so the
                // same name is not reported twice.
                if (string.IsNullOrWhiteSpace(trackArtist) && !string.IsNullOrWhiteSpace(albumArtist))
                {
                    trackArtist = albumArtist;
                    albumArtist = null;
                }

                string? albumName = null;
                if (!await reader.IsDBNullAsync(3, cancellationToken)) 
                {
                    if (reader[3] is string album) 
                    {
                        albumName = album;
                    }
                }

                string? title = null;
                if (!await reader.IsDBNullAsync(4, cancellationToken)) 
                {
                    if (reader[4] is string track) 
                    {
                        title = track;
                    }
                }
                
                // Only a missing title falls back to the file name; an empty string from the index
                // is kept as is.
                if (title is null) 
                {
                    title = Path.GetFileNameWithoutExtension(trackPath);
                }

                int trackNumber = 0;
                if (!await reader.IsDBNullAsync(5, cancellationToken)) 
                {
                    if (reader[5] is int tn) 
                    {
                        trackNumber = tn;
                    }
                    else if (reader[5] is uint or long or ulong)
                    {
                        trackNumber = (int)Math.Clamp(Convert.ToDecimal(reader[5]), 0, int.MaxValue);
                    }
                }

                long size = 0;
                if (!await reader.IsDBNullAsync(6, cancellationToken)) 
                {
                    // The size is read only when it arrives as a decimal, and its fractional part
                    // is truncated.
                    if (reader[6] is decimal dbSize) 
                    {
                        size = (long)dbSize;
                    }
                }

                resultHandler?.Invoke(new WindowsMusicItem(trackPath, title, albumName, trackArtist, albumArtist, trackNumber, size));
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception)
            {
                continue;
            }
        }
    }

    /// <summary>
    /// Cancellation is checked once per file, not during the folder lookup or the file listing.
    /// </summary>
    private static async Task FetchTracksWithWindowsStorageAsync(string path, Action<WindowsMusicItem>? resultHandler, CancellationToken cancellationToken)
    {
        StorageFolder? musicFolder = await StorageFolder.GetFolderFromPathAsync(path);
        if (musicFolder is null) return;

        var files = await musicFolder.GetFilesAsync(CommonFileQuery.OrderByName);
        foreach (var file in files)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                // Comparing the lowercased type lets ".MP3" match the ".mp3" entry.
                if (!SupportedExtensions.Contains(file.FileType.ToLower())) continue;

                var props = await file.Properties.GetMusicPropertiesAsync();

                // The same path normalization as the index path is applied so both sources produce
                // paths in one form.
                string trackPath = file.Path.Replace('/', '\\');
                if (trackPath.StartsWith(@"file:", StringComparison.OrdinalIgnoreCase))
                    trackPath = trackPath[5..];

                string? trackArtist = !string.IsNullOrWhiteSpace(props.Artist) ? props.Artist : null;
                string? albumArtist = !string.IsNullOrWhiteSpace(props.AlbumArtist) ? props.AlbumArtist : null;

                if (string.IsNullOrWhiteSpace(trackArtist) && !string.IsNullOrWhiteSpace(albumArtist))
                {
                    trackArtist = albumArtist;
                    albumArtist = null;
                }

                string? albumName = !string.IsNullOrWhiteSpace(props.Album) ? props.Album : null;
                string title = !string.IsNullOrWhiteSpace(props.Title) ? props.Title : Path.GetFileNameWithoutExtension(trackPath);
                // TrackNumber is unsigned, so the clamp caps values above int.MaxValue before the
                // cast.
                int trackNumber = (int)Math.Clamp(props.TrackNumber, 0, int.MaxValue);
                
                long size = 0;
                var basicProps = await file.GetBasicPropertiesAsync();
                // The unsigned size is clamped to long.MaxValue so the cast cannot wrap to a
                // negative value.
                size = (long)Math.Clamp(basicProps.Size, 0, long.MaxValue);

                resultHandler?.Invoke(new WindowsMusicItem(trackPath, title, albumName, trackArtist, albumArtist, trackNumber, size));
            }
            catch (OperationCanceledException) { throw; }
            catch (Exception) { continue; }
        }
    }
}
