/*
 * Looks up a picture for a music artist through the Spotify Web API and keeps a local copy on disk
 * so repeat requests skip the network. GetArtistImageAsync names the cache file with a SHA-1 hash
 * of the artist's lowercased name. On a hit it uses that file; on a miss it runs a one-result
 * artist search, keeps the first result whose name matches, downloads its first image into the
 * cache and records the Spotify id. The static client, failure flag and cache directory are shared
 * by every caller, and one semaphore serialises both client creation and searches. A small SQLite
 * table can map ids to name hashes.
 */
namespace was.toucdroidtransferhcopy.features.music.data.readers
{
    using Microsoft.UI.Xaml.Media.Imaging;
    using Microsoft.Data.Sqlite;
    using SpotifyAPI.Web;
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using was.azure.applicationinsights;
    using was.droidtransfer.features.music.data;
    using was.droidtransfer.features.music.data.readers;
    using was.droidtransfer.features.utilities;

    /// <summary>
    /// Holds only static state, so every caller shares one Spotify client and one cache directory
    /// for the process lifetime.
    /// </summary>
    internal class ArtistImageLoader
    {
        /// <summary>
        /// One permit: at most one holder at a time, used both by the search in GetArtistImageAsync
        /// and by EnsureClientAsync.
        /// </summary>
        private static readonly SemaphoreSlim semaphore = new(1, 1);
        private static SpotifyClient client;
        /// <summary>
        /// Once true, EnsureClientAsync returns at once and never tries to build the client again.
        /// </summary>
        private static bool clientFailed;
        private static string cacheDirectory;

        public static async Task<ArtworkInfo> GetArtistImageAsync(Artist artist)
        {
            ArtistFilter filter = ArtistFilterFactory.fpr();
            filter.Artist = artist;

            // Nothing can be looked up without an artist, and a null from ArtistKeys.fpt also ends
            // the lookup early with null.
            if (filter.Artist == null || ArtistKeys.fpt(filter.Artist) == null)
                return null;

            if (ArtistImageLoader.client == null)
                await SpotifyAuth.fpv();

            // Checked again because the awaited call may still leave the client or the cache
            // directory unset; without both, no search or cache path is possible.
            if (ArtistImageLoader.client == null || ArtistImageLoader.cacheDirectory == null)
                return null;

            using SHA1 sha1 = SHA1.Create();
            // Example: "Queen" becomes "queen", its 20-byte SHA-1 digest becomes 40 uppercase hex
            // characters, and that string is the cache file name. The name is lowercased but not
            // trimmed here, while the search text below is also trimmed.
            string hash = Convert.ToHexString(sha1.ComputeHash(Encoding.UTF8.GetBytes(ArtistNames.fpp(filter.Artist).ToLower())));
            string imagePath = null;
            string cachePath = Path.Combine(ArtistImageLoader.cacheDirectory, hash);
            ArtworkInfo artwork = ImageResultFactory.fpx();
            // A cache hit needs no network; the file path is used as the image source directly.
            if (File.Exists(cachePath))
            {
                imagePath = cachePath;
                ImageStore.fqb(artwork, await CachedPathLookup.fpz(hash));
            }
            else
            {
                // Every exit from the search, successful or not, releases the permit before
                // leaving. An exit that skipped the release would block all later searches.
                await ArtistImageLoader.semaphore.WaitAsync();
                SearchRequest request = new(SearchRequest.Types.Artist, ArtistNames.fpp(filter.Artist).ToLower().Trim());
                // Only the top search result comes back, so the name filter below checks at most
                // one candidate.
                request.Limit = 1;
                SearchResponse response = null;
                try
                {
                    response = await ArtistImageLoader.client.Search.Item(request);
                }
                catch (APITooManyRequestsException err)
                {
                    ApplicationInsights.TrackTrace("Spotify rate limit reached. Retrying automatically.", SeverityLevel.Information);
                    TimeSpan retryAfter = err.RetryAfter;
                    // Waits one tick longer than the server's hint and then retries exactly once.
                    // Example: a 3-second RetryAfter gives 30,000,000 + 1 ticks, which is 3 s plus
                    // 100 ns. Only the Seconds component of the TimeSpan is used.
                    await Task.Delay(new TimeSpan((retryAfter.Seconds * 10000000L) + 1L));
                    try
                    {
                        response = await ArtistImageLoader.client.Search.Item(request);
                    }
                    catch (Exception)
                    {
                        ArtistImageLoader.semaphore.Release();
                        return null;
                    }
                }
                catch (Exception)
                {
                    ArtistImageLoader.semaphore.Release();
                    return null;
                }
                ArtistImageLoader.semaphore.Release();
                if (response == null)
                    return null;
                if (response.Artists?.Items != null)
                {
                    // MatchesArtist requires the lowercased names to be equal, so a result whose
                    // name differs in any way other than letter case yields no match.
                    FullArtist match = response.Artists.Items.Cast<FullArtist>().Where(filter.MatchesArtist).FirstOrDefault();
                    if (match != null)
                    {
                        Image image = match?.Images.FirstOrDefault();
                        if (image != null)
                        {
                            // Starts as the remote URL; a successful download replaces it with the
                            // cache path, and any other failure clears it.
                            imagePath = image.Url;
                            using (HttpClient http = new())
                            {
                                try
                                {
                                    HttpResponseMessage httpResponse = await http.GetAsync(new Uri(image.Url));
                                    if (httpResponse.StatusCode == HttpStatusCode.OK)
                                    {
                                        // CreateNew makes the open fail if a file with this name
                                        // already exists, rather than overwriting it.
                                        FileStream stream = new(cachePath, FileMode.CreateNew);
                                        try
                                        {
                                            await httpResponse.Content.CopyToAsync(stream);
                                        }
                                        catch
                                        {
                                            // A copy that fails partway leaves no half-written
                                            // file behind, because the file is closed and deleted.
                                            // The rethrown exception reaches the handlers below.
                                            stream.Close();
                                            File.Delete(cachePath);
                                            throw;
                                        }
                                        stream.Close();
                                    }
                                    imagePath = cachePath;
                                }
                                catch (IOException err)
                                {
                                    // An IOException with this particular HResult still counts as
                                    // having the image at the cache path. Other IOExceptions leave
                                    // imagePath as the remote URL.
                                    if (err.HResult == unchecked((int)0x80070050))
                                        imagePath = cachePath;
                                }
                                catch (Exception)
                                {
                                    imagePath = null;
                                }
                            }
                        }
                        // The artist id is recorded on the result and indexed under the name hash
                        // even when no image was found or the download failed.
                        if (match?.Id != null)
                        {
                            ImageStore.fqb(artwork, match?.Id);
                            ArtistIdIndex.fqd(hash, match?.Id);
                        }
                    }
                }
            }
            // The bitmap source is either a local file path or a remote URL. When imagePath is
            // null, the artwork is returned with no image bound.
            if (imagePath != null)
                ImageBinder.fqf(artwork, new BitmapImage(new Uri(imagePath)));

            return artwork;
        }

        /// <summary>
        /// Checks the client and the failure flag before and after taking the semaphore. Callers
        /// that queued while another call built the client therefore return without building a
        /// second one.
        /// </summary>
        private static async Task EnsureClientAsync()
        {
            if (ArtistImageLoader.client != null || ArtistImageLoader.clientFailed)
                return;

            await ArtistImageLoader.semaphore.WaitAsync();
            try
            {
                if (ArtistImageLoader.client != null || ArtistImageLoader.clientFailed)
                    return;

                SpotifyClientConfig config = SpotifyClientConfig.CreateDefault();
                ClientCredentialsRequest request = new("YOUR_SPOTIFY_CLIENT_ID", "YOUR_SPOTIFY_CLIENT_SECRET");
                ClientCredentialsTokenResponse token = await new OAuthClient(config).RequestToken(request);
                // A null token returns without setting clientFailed, so a later call will try
                // again.
                if (token == null)
                    return;
                ArtistImageLoader.client = new SpotifyClient(config.WithToken(token.AccessToken, StringTable.Lookup(29647)));
                // The cache lives in a ThumbnailCache folder under the user's application-data
                // folder and is created on first use.
                ArtistImageLoader.cacheDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ThumbnailCache");
                if (!Directory.Exists(ArtistImageLoader.cacheDirectory))
                    Directory.CreateDirectory(ArtistImageLoader.cacheDirectory);
            }
            catch (Exception err)
            {
                // Any exception while building the client or the cache folder disables Spotify
                // lookups for the rest of the process and is reported to telemetry.
                ArtistImageLoader.client = null;
                ArtistImageLoader.clientFailed = true;
                ApplicationInsights.TrackException(err);
            }
            finally
            {
                ArtistImageLoader.semaphore.Release();
            }
        }

        /// <summary>
        /// Adds one (id, hash) row per call and never checks for an existing row, so calling it
        /// twice with the same key stores two rows. A null value stores nothing; a null key is
        /// stored as SQL NULL.
        /// </summary>
        private static async void SaveMappingAsync(string key, string value)
        {
            if (ArtistImageLoader.cacheDirectory == null || value == null)
                return;

            string databasePath = Path.Combine(ArtistImageLoader.cacheDirectory, "thumbnail.db");
            // The database file and table are created only when the file is missing; errors during
            // creation are ignored here. The insert below then reports its own failures to
            // telemetry.
            if (!File.Exists(databasePath))
            {
                try
                {
                    SqliteConnection connection = new("Filename=" + databasePath);
                    await connection.OpenAsync();
                    string createSql = "CREATE TABLE IF NOT EXISTS thumbnails (id TEXT, hash TEXT)";
                    SqliteCommand createCommand = new(createSql, connection);
                    try
                    {
                        await createCommand.ExecuteNonQueryAsync();
                        await connection.CloseAsync();
                    }
                    finally
                    {
                        if (createCommand != null)
                            createCommand.Dispose();
                    }
                }
                catch (Exception)
                {
                }
            }
            try
            {
                SqliteConnection connection = await SQLiteUtilities.ConnectToDatabaseAsync(databasePath, SqliteOpenMode.ReadWrite);
                if (connection == null)
                    return;
                string insertSql = "INSERT INTO thumbnails (id, hash) VALUES ($id, $hash)";
                SqliteCommand insertCommand = new(insertSql, connection);
                insertCommand.Parameters.AddWithValue("$id", (object)key ?? DBNull.Value);
                insertCommand.Parameters.AddWithValue("$hash", value);
                try
                {
                    await insertCommand.ExecuteNonQueryAsync();
                }
                finally
                {
                    if (insertCommand != null)
                        insertCommand.Dispose();
                }
                await connection.CloseAsync();
            }
            catch (Exception err)
            {
                ApplicationInsights.TrackException(err);
            }
        }

        /// <summary>
        /// Returns the hash stored for an id, or null when the cache directory, database,
        /// connection or a matching row is missing, or on any error.
        /// </summary>
        private static async Task<string> LoadMappingAsync(string key)
        {
            if (ArtistImageLoader.cacheDirectory == null)
                return null;

            try
            {
                string databasePath = Path.Combine(ArtistImageLoader.cacheDirectory, "thumbnail.db");
                if (!File.Exists(databasePath))
                    return null;

                SqliteConnection connection = await SQLiteUtilities.ConnectToDatabaseAsync(databasePath, SqliteOpenMode.ReadOnly);
                if (connection == null)
                    return null;

                string selectSql = "SELECT * FROM thumbnails WHERE id = $id";
                SqliteCommand selectCommand = new(selectSql, connection);
                // A null key binds SQL NULL, and under SQL rules id = NULL matches no row, so a
                // null key always yields null.
                selectCommand.Parameters.AddWithValue("$id", (object)key ?? DBNull.Value);
                string result = null;
                try
                {
                    SqliteDataReader reader = await selectCommand.ExecuteReaderAsync();
                    try
                    {
                        // When several rows share an id, each row overwrites result, so the last
                        // row the reader returns wins. Without ORDER BY, SQLite does not guarantee
                        // which row that is.
                        while (await reader.ReadAsync())
                        {
                            string value = await SQLiteUtilities.GetStringAsync("hash", reader);
                            result = value;
                        }
                        await reader.CloseAsync();
                    }
                    finally
                    {
                        if (reader != null)
                            reader.Dispose();
                    }
                }
                finally
                {
                    if (selectCommand != null)
                        selectCommand.Dispose();
                }
                return result;
            }
            catch (Exception err)
            {
                ApplicationInsights.TrackException(err);
                return null;
            }
        }

        /// <summary>
        /// Carries the local artist to Spotify's result filtering through its MatchesArtist method.
        /// The Artist field must be set before MatchesArtist is called.
        /// </summary>
        internal sealed class ArtistFilter
        {
            public Artist Artist;

            internal bool MatchesArtist(FullArtist fullArtist)
            {
                // Uses culture-sensitive ToLower on both sides, so the comparison ignores letter
                // case under the current culture but not spacing or punctuation.
                return fullArtist.Name.ToLower() == ArtistNames.fpp(Artist).ToLower();
            }
        }
    }
}
