/*
 * Keeps article text chunks and their vector embeddings in a SQLite knowledge database, with each
 * chunk linked to an ArticleSource row that holds its title, URL and timestamp. LoadAsync must run
 * first: it picks the database path, checks the stored schema version, and either creates the
 * tables or migrates an older layout. Every other method opens its own connection through
 * _openConnectionAsync, which copies a packaged ms-appx database into local app storage once and
 * then points the shared _dbPath at that copy. Embeddings are stored as JSON float arrays and are
 * parsed back on every read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Windows.Storage;

namespace was.ai.tools;

/// <summary>
/// Every member is static, so _dbPath is one shared value for the whole process, and changing it
/// redirects every later call.
/// </summary>
public static class ArticleChunkStorage
{
    /// <summary>
    /// Versions are kept in hundredths in SQLite's user_version, so 101 is shown to users as 1.01.
    /// </summary>
    const long MaximumSupportedVersion = 101;
    /// <summary>
    /// With the minimum equal to the maximum, LoadAsync accepts only a stored version of 101, or 0,
    /// which SQLite reports for a file whose user_version was never set.
    /// </summary>
    const long MinimumSupportedVersion = 101;

    /// <summary>
    /// Raised with a null sender, either with the database path when no embeddings were read or
    /// with exception text when reading failed.
    /// </summary>
    public static event EventHandler<string>? OnEmptyArticleStorageFound;

    /// <summary>
    /// Starts as a package URI and is overwritten with the local file path once
    /// _ensureDatabaseAsync has copied the file.
    /// </summary>
    static string _dbPath = "ms-appx:///Assets/llm_knowledge.db";

    /// <summary>
    /// Passing a source replaces the path for all later calls; passing null keeps the current path,
    /// which may already be the local copy.
    /// </summary>
    public static async Task LoadAsync(string? source = null)
    {
        if (source != null)
            _dbPath = source;


        using var connection = await _openConnectionAsync();
        using var command = connection.CreateCommand();

        // The version is read before any table check so that an unsupported file is rejected
        // before anything is written to it.
        command.CommandText = "PRAGMA user_version;";
        var version = await command.ExecuteScalarAsync();
        if (version is long v)
        {
            if (v > MaximumSupportedVersion)
                throw new InvalidOperationException($"Knowledge database version ({v / 100.0}) is higher than the maximum supported ({MaximumSupportedVersion / 100.0})." +
                    $"You may need to update the package.");
            // Zero is let through here because it marks a database whose version was never
            // written; the next step either stamps it or creates the tables.
            if (v != 0 && v < MinimumSupportedVersion)
                throw new InvalidOperationException($"Knowledge database version ({v / 100.0}) is lower than the minimum supported ({MinimumSupportedVersion / 100.0})." +
                    $"You may need to upgrade the database or use an earlier package.");
        }
        else
            throw new InvalidOperationException("Unknown knowledge database version.");


        // An existing ArticleChunks table means a populated database that may need migrating, even
        // at version 0; otherwise a fresh schema is built.
        if (await _doesDatabaseContainTableAsync(connection, "ArticleChunks"))
            await _upgradeDatabaseAsync(connection, v);
        else
            await _createDatabaseAsync(connection);

    }
    /// <summary>
    /// Builds the current two-table layout: chunks point to their source through SourceId instead
    /// of repeating the title and URL on each row.
    /// </summary>
    static async Task _createDatabaseAsync(SqliteConnection connection)
    {
        using var command = connection.CreateCommand();

        // The version is stamped before the tables are created, so a later LoadAsync sees 101 and
        // does not reject this file.
        command.CommandText = $"PRAGMA user_version = {MaximumSupportedVersion};";
        await command.ExecuteNonQueryAsync();

        command.CommandText = @"CREATE TABLE ArticleChunks (
                    Id INTEGER PRIMARY KEY AUTOINCREMENT,
                    SourceId INTEGER,
                    Text TEXT,
                    Embedding TEXT
                );";
        await command.ExecuteNonQueryAsync();


        command.CommandText = @"CREATE TABLE ArticleSource (
                    Id INTEGER PRIMARY KEY AUTOINCREMENT,
                    Title TEXT,
                    Url TEXT,
                    UpdatedAt TEXT
                );";
        await command.ExecuteNonQueryAsync();
    }

    /// <summary>
    /// Brings an existing database up to version 101; each step checks the schema itself, so
    /// running it on a database that is already current changes nothing.
    /// </summary>
    static async Task _upgradeDatabaseAsync(SqliteConnection connection, long version)
    {
        // A populated file with no version is treated as current-era data and stamped 101; the
        // table check below still migrates it if it has the old columns.
        if (version == 0)
        {
            {
                using var command = connection.CreateCommand();

                command.CommandText = $"PRAGMA user_version = {MaximumSupportedVersion};";
                await command.ExecuteNonQueryAsync();
            }
        }

        // version 101 added ArticleSource table and SourceId, which replaced SourceUrl, Title, and UpdatedAt in ArticleChunks
        if (!await _doesDatabaseContainTableAsync(connection, "ArticleSource"))
        {
            using var command = connection.CreateCommand();

            // create new source table
            command.CommandText = @"CREATE TABLE ArticleSource (
                        Id INTEGER PRIMARY KEY AUTOINCREMENT,
                        Title TEXT,
                        Url TEXT,
                        UpdatedAt TEXT
                    );";
            await command.ExecuteNonQueryAsync();

            // create link between new source table and old Title and SourceUrl
            command.CommandText = @"ALTER TABLE ArticleChunks ADD COLUMN SourceId INTEGER;";
            await command.ExecuteNonQueryAsync();

            // move old title and source url data into new link between
            command.CommandText = @"SELECT DISTINCT Title, SourceUrl FROM ArticleChunks;";
            using (var reader = await command.ExecuteReaderAsync())
            {
                // The new ArticleSource table is empty and AUTOINCREMENT, so its ids run 1, 2, 3
                // in insert order; this counter tracks them instead of querying each new id.
                long sourceId = 0;

                // insert distinct Title and SourceUrl pairs into ArticleSource for article reference,
                // then update ArticleChunks with the corresponding SourceId reference for the new ArticleSource ids 
                while (await reader.ReadAsync())
                {
                    string url = await reader.IsDBNullAsync(1) ? string.Empty : reader.GetString(1);

                    // Pairs with a blank or null URL create no source, so their chunks keep a NULL
                    // SourceId and lose their title when the old columns are dropped.
                    if (!string.IsNullOrWhiteSpace(url))
                    {
                        string title = await reader.IsDBNullAsync(0) ? string.Empty : reader.GetString(0);

                        using var insertCommand = connection.CreateCommand();
                        insertCommand.CommandText = @"INSERT INTO ArticleSource (
                            Title, Url, UpdatedAt
                          )
                          VALUES (
                            $title, $url, $updatedAt
                          );";
                        insertCommand.Parameters.AddWithValue("$title", title);
                        insertCommand.Parameters.AddWithValue("$url", url);
                        // The old per-chunk UpdatedAt values are not carried over; every migrated
                        // source gets the migration time in round-trip "o" format.
                        insertCommand.Parameters.AddWithValue("$updatedAt", DateTime.UtcNow.ToString("o"));
                        await insertCommand.ExecuteNonQueryAsync();

                        // Example: if the third distinct pair inserted gets row id 3, the counter
                        // also reaches 3, and every chunk with that SourceUrl is set to SourceId
                        // 3.
                        sourceId += 1;
                        using var updateCommand = connection.CreateCommand();
                        updateCommand.CommandText = @"UPDATE ArticleChunks
                            SET SourceId = $sourceId
                            WHERE SourceUrl = $url;";
                        updateCommand.Parameters.AddWithValue("$sourceId", sourceId);
                        updateCommand.Parameters.AddWithValue("$url", url);
                        await updateCommand.ExecuteNonQueryAsync();
                    }
                }
            }

            // The old columns are dropped only after the reader is disposed, once every chunk has
            // been linked to its source.
            command.CommandText = @"ALTER TABLE ArticleChunks DROP SourceUrl;";
            await command.ExecuteNonQueryAsync();

            command.CommandText = @"ALTER TABLE ArticleChunks DROP Title;";
            await command.ExecuteNonQueryAsync();

            command.CommandText = @"ALTER TABLE ArticleChunks DROP UpdatedAt;";
            await command.ExecuteNonQueryAsync();

            // VACUUM rebuilds the file to reclaim the space freed by the dropped columns.
            command.CommandText = @"VACUUM;";
            await command.ExecuteNonQueryAsync();
        }
    }

    /// <summary>
    /// Finds or creates the source row by exact URL match, then inserts the chunk linked to it; an
    /// existing source keeps its stored title and timestamp.
    /// </summary>
    public static async Task SaveChunkAsync(ArticleChunk chunk)
    {
        using var connection = await _openConnectionAsync();

        using var command = connection.CreateCommand();
        command.CommandText = "SELECT Id FROM ArticleSource WHERE Url = $url;";
        command.Parameters.AddWithValue("$url", chunk.SourceUrl);
        long sourceId;
        // An existing source returns its Id as a long; no row gives null and leads to inserting a
        // new source.
        if (await command.ExecuteScalarAsync() is long id)
            sourceId = id;
        else
        {
            using var insertSourceCommand = connection.CreateCommand();
            insertSourceCommand.CommandText = @"INSERT INTO ArticleSource (
                        Title, Url, UpdatedAt
                      )
                      VALUES (
                        $title, $url, $updatedAt
                      );";
            insertSourceCommand.Parameters.AddWithValue("$title", chunk.Title);
            insertSourceCommand.Parameters.AddWithValue("$url", chunk.SourceUrl);
            insertSourceCommand.Parameters.AddWithValue("$updatedAt", chunk.UpdatedAt.ToString("o"));
            await insertSourceCommand.ExecuteNonQueryAsync();

            // The same SELECT is run again after the insert to read the new source's id.
            if (await command.ExecuteScalarAsync() is long newId)
                sourceId = newId;
            else
                throw new Exception("Failed to retrieve newly inserted source ID.");
        }

        using var insertCommand = connection.CreateCommand();
        insertCommand.CommandText = @"INSERT INTO ArticleChunks
                    ( SourceId, Text, Embedding)
                    VALUES
                    ( $sourceId, $text, $embedding);";

        insertCommand.Parameters.AddWithValue("sourceId", sourceId);
        insertCommand.Parameters.AddWithValue("$text", chunk.Text);
        // The embedding is stored as JSON text, such as [0.1,0.2], and read back with
        // JsonSerializer.Deserialize<float[]>.
        insertCommand.Parameters.AddWithValue("$embedding", JsonSerializer.Serialize(chunk.Embedding));

        await insertCommand.ExecuteNonQueryAsync();
    }

    /// <summary>
    /// The LEFT JOIN still returns a chunk whose source row is missing, giving an empty title and
    /// URL and DateTime.MinValue for its date.
    /// </summary>
    public static async Task<ArticleChunk?> GetChunkFromIdAsync(int id)
    {
        using var connection = await _openConnectionAsync();

        using var command = connection.CreateCommand();
        command.CommandText = @"SELECT source.Title, chunk.Text, source.Url, source.UpdatedAt, chunk.Embedding 
                  FROM ArticleChunks chunk 
                  LEFT JOIN ArticleSource source 
                    ON source.Id = chunk.SourceId
                  WHERE chunk.Id = $id
                  LIMIT 1;";
        command.Parameters.AddWithValue("$id", id);

        using var reader = await command.ExecuteReaderAsync();
        // Returns null when no chunk has this id, or when its Text or Embedding column is NULL.
        if (!await reader.ReadAsync() || await reader.IsDBNullAsync(1) || await reader.IsDBNullAsync(4))
            return null;

        var embedding = JsonSerializer.Deserialize<float[]>(reader.GetString(4));
        // JSON text of "null" deserializes to null, so such a chunk is treated as absent as well.
        if (embedding == null)
            return null;

        return new ArticleChunk()
        {
            Title = await reader.IsDBNullAsync(0) ? string.Empty : reader.GetString(0),
            Text = reader.GetString(1),
            SourceUrl = await reader.IsDBNullAsync(2) ? string.Empty : reader.GetString(2),
            UpdatedAt = await reader.IsDBNullAsync(3) ? DateTime.MinValue : DateTime.Parse(reader.GetString(3)),
            Embedding = embedding
        };
    }

    /// <summary>
    /// Returns only ids and parsed embeddings so that callers can search across all chunks without
    /// loading their text.
    /// </summary>
    public static async Task<List<(int Id, float[] Embedding)>> GetAllChunkIdsAndEmbeddings()
    {
        var results = new List<(int, float[])>();
        try
        {
            using var connection = await _openConnectionAsync();

            using var command = connection.CreateCommand();
            command.CommandText = "SELECT Id, Embedding FROM ArticleChunks;";

            using var reader = await command.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                if (!await reader.IsDBNullAsync(1))
                {
                    var embedding = JsonSerializer.Deserialize<float[]>(reader.GetString(1));
                    if (embedding != null)
                        results.Add(new(reader.GetInt32(0), embedding));
                }
            }
        }
        catch(Exception e)
        {
            // Any failure, including opening or copying the database, is reported through the
            // event with the exception text, and the rows read so far are returned.
            OnEmptyArticleStorageFound?.Invoke(null, "Exception: "+e.ToString());
            return results;
        }

        // An empty result also raises the event, this time carrying the database path.
        if (results.Count == 0)
            OnEmptyArticleStorageFound?.Invoke(null, _dbPath);
        
        return results;
    }

    /// <summary>
    /// Rows with a NULL Text or Embedding, or an embedding that parses to null, are skipped, so the
    /// list can be shorter than the number of matching rows.
    /// </summary>
    public static async Task<List<ArticleChunk>> GetChunksBySourceIdAsync(int sourceId)
    {
        var results = new List<ArticleChunk>();

        using var connection = await _openConnectionAsync();

        using var command = connection.CreateCommand();
        command.CommandText = @"SELECT source.Title, chunk.Text, source.Url, source.UpdatedAt, chunk.Embedding 
                  FROM ArticleChunks chunk 
                  LEFT JOIN ArticleSource source 
                    ON source.Id = chunk.SourceId
                  WHERE chunk.SourceId = $sourceId;";
        command.Parameters.AddWithValue("$sourceId", sourceId);

        using var reader = await command.ExecuteReaderAsync();
        while (await reader.ReadAsync())
        {
            if (!await reader.IsDBNullAsync(1) && !await reader.IsDBNullAsync(4))
            {
                var embedding = JsonSerializer.Deserialize<float[]>(reader.GetString(4));
                if (embedding != null)
                    results.Add(new ArticleChunk()
                    {
                        Title = await reader.IsDBNullAsync(0) ? string.Empty : reader.GetString(0),
                        Text = reader.GetString(1),
                        SourceUrl = await reader.IsDBNullAsync(2) ? string.Empty : reader.GetString(2),
                        UpdatedAt = DateTime.Parse(reader.GetString(3)),
                        Embedding = embedding
                    });
            }
        }
        return results;
    }

    /// <summary>
    /// COUNT(*) comes back as a long and is cast down to int; any other result type gives 0.
    /// </summary>
    public static async Task<int> GetChunkCountAsync()
    {
        using var connection = await _openConnectionAsync();
        using var command = connection.CreateCommand();

        command.CommandText = "SELECT COUNT(*) FROM ArticleChunks;";

        var result = await command.ExecuteScalarAsync();
        if (result is long count)
            return (int)count;
        else
            return 0;
    }

    /// <summary>
    /// Returns every source id in the order SQLite returns them, with no ORDER BY.
    /// </summary>
    public static async Task<List<int>> GetAllSourceIdsAsync()
    {
        var results = new List<int>();

        using var connection = await _openConnectionAsync();
        using var command = connection.CreateCommand();
        command.CommandText = @"SELECT Id FROM ArticleSource;";

        using var reader = await command.ExecuteReaderAsync();
        while (await reader.ReadAsync())
            results.Add(reader.GetInt32(0));

        return results;
    }

    /// <summary>
    /// Returns null when no source has this id; a NULL URL or title becomes an empty string.
    /// </summary>
    public static async Task<ArticleSource?> GetSourceByIdAsync(int sourceId)
    {
        using var connection = await _openConnectionAsync();

        using var command = connection.CreateCommand();
        command.CommandText = @"SELECT Title, Url, UpdatedAt 
                  FROM ArticleSource 
                  WHERE Id = $sourceId
                  LIMIT 1;";
        command.Parameters.AddWithValue("$sourceId", sourceId);

        using var reader = await command.ExecuteReaderAsync();
        if (!await reader.ReadAsync())
            return null;

        // The URL goes through the ArticleSource constructor, while the id, title and date are set
        // as properties afterwards.
        return new ArticleSource(await reader.IsDBNullAsync(1) ? string.Empty : reader.GetString(1))
        {
            Id = sourceId,
            Title = await reader.IsDBNullAsync(0) ? string.Empty : reader.GetString(0),
            UpdatedAt = DateTime.Parse(reader.GetString(2)),
        };
    }

    /// <summary>
    /// Lowercasing together with LIKE, which SQLite compares without regard to ASCII case, lets a
    /// URL match whatever case it was stored in.
    /// </summary>
    public static async Task<ArticleSource?> GetSourceByUrlAsync(string url)
    {
        using var connection = await _openConnectionAsync();

        using var command = connection.CreateCommand();
        command.CommandText = @"SELECT Id, Title, Url, UpdatedAt 
                  FROM ArticleSource 
                  WHERE Url LIKE $url
                  LIMIT 1;";
        command.Parameters.AddWithValue("$url", url.ToLower());

        using var reader = await command.ExecuteReaderAsync();
        if (!await reader.ReadAsync())
            return null;

        return new ArticleSource(await reader.IsDBNullAsync(2) ? string.Empty : reader.GetString(2))
        {
            Id = reader.GetInt32(0),
            Title = await reader.IsDBNullAsync(1) ? string.Empty : reader.GetString(1),
            UpdatedAt = DateTime.Parse(reader.GetString(3)),
        };
    }

    /// <summary>
    /// Chunks are deleted before their source row, so no chunk is left pointing at a removed
    /// source.
    /// </summary>
    public static async Task<bool> DeleteSourceAsync(int sourceId)
    {
        using var connection = await _openConnectionAsync();

        // Delete chunks for the Source
        using var command = connection.CreateCommand();
        command.CommandText = "DELETE FROM ArticleChunks WHERE SourceId = $sourceId;";
        command.Parameters.AddWithValue("$sourceId", sourceId);
        await command.ExecuteNonQueryAsync();

        // Delete source by its source Id
        command.CommandText = "DELETE FROM ArticleSource WHERE Id = $sourceId;";
        // False means no source row had this id; any chunks carrying that SourceId have already
        // been deleted, and the VACUUM is skipped.
        if (await command.ExecuteNonQueryAsync() == 0)
            return false;

        // compact database after deletions
        command.CommandText = @"VACUUM;";
        await command.ExecuteNonQueryAsync();

        return true;
    }

    public static async Task<int> GetSourceCountAsync()
    {
        using var connection = await _openConnectionAsync();

        using var command = connection.CreateCommand();
        command.CommandText = "SELECT COUNT(*) FROM ArticleSource;";

        var result = await command.ExecuteScalarAsync();
        if (result is long count)
            return (int)count;
        else
            return 0;
    }

    /// <summary>
    /// Converts the stored hundredths back to a display value, such as 101 to 1.01; a non-long
    /// result gives 0.0.
    /// </summary>
    public static async Task<double> GetVersionAsync()
    {
        using var connection = await _openConnectionAsync();

        using var command = connection.CreateCommand();
        command.CommandText = "PRAGMA user_version;";

        var result = await command.ExecuteScalarAsync();
        if (result is long v)
            return v / 100.0;
        else
            return 0.0;
    }

    /// <summary>
    /// Each call returns a new, already opened connection that the caller must dispose; the data
    /// source is resolved on every open.
    /// </summary>
    static async Task<SqliteConnection> _openConnectionAsync()
    {
        var connection = new SqliteConnection(new SqliteConnectionStringBuilder()
        {
            DataSource = await _ensureDatabaseAsync(_dbPath)
        }.ConnectionString);

        await connection.OpenAsync();

        return connection;
    }

    /// <summary>
    /// For a package URI the file is copied into the app's local folder, replacing any earlier
    /// copy; any other path is used as it is.
    /// </summary>
    static async Task<string> _ensureDatabaseAsync(string dbPath)
    {
        if (dbPath.StartsWith("ms-appx:///"))
        {
            var destinationFolder = ApplicationData.Current.LocalFolder;
            var fileUri = new Uri(dbPath);

            // copy the database file from the package to local storage
            var sourceFile = await StorageFile.GetFileFromApplicationUriAsync(fileUri);
            var destinationFile = await sourceFile.CopyAsync(destinationFolder, Path.GetFileName(dbPath), NameCollisionOption.ReplaceExisting);

            // Storing the local path means later opens skip the copy, until LoadAsync is handed an
            // ms-appx path again.
            _dbPath = destinationFile.Path;
            return destinationFile.Path;
        }
        else
            return dbPath;
    }

    /// <summary>
    /// Looks up the name in sqlite_master; ExecuteScalarAsync gives null when no table row matches.
    /// </summary>
    static async Task<bool> _doesDatabaseContainTableAsync(SqliteConnection connection, string tableName)
    {
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name=$tableName;";
        command.Parameters.AddWithValue("$tableName", tableName);
        return await command.ExecuteScalarAsync() != null;
    }

    /// <summary>
    /// Builds a connection string for the current _dbPath so that Microsoft.Data.Sqlite can close
    /// the pooled connections kept for that file.
    /// </summary>
    public static void ClearPool()
    {
        using var connection = new SqliteConnection($"Data Source={_dbPath}");
        SqliteConnection.ClearPool(connection);
    }
}
