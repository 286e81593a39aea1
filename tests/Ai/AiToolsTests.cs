/*
 * Tests for the AI tools: splitting text into overlapping word chunks, storing embedded chunks in
 * SQLite and finding them by nearest embedding, and moving an older one-table database into the
 * source layout. The storage and index are static, so each database test first calls LoadAsync
 * with its file. It then saves or searches. WithDatabase gives each test a fresh temporary folder.
 */
using Microsoft.Data.Sqlite;
using was.ai.tools;
using Xunit;

namespace Tests.Ai;

public class AiToolsTests
{
    [Fact]
    public void ChunksOverlapAndEndOnTheLastWord()
    {
        // 600 words, w0 to w599, enough for more than two chunks under the default options.
        var text = string.Join(" ", Enumerable.Range(0, 600).Select(i => $"w{i}"));

        var chunks = TextChunker.Chunk(text, new TextChunkerOptions()).Select(c => c.Split(' ')).ToList();

        // The starts and ends trace the default chunking: each chunk spans 250 words and the next
        // begins 210 words later, sharing 40. The third runs from w420 to the last word, w599, so
        // there is no fourth chunk.
        Assert.Equal(3, chunks.Count);
        Assert.Equal(new[] { "w0", "w210", "w420" }, chunks.Select(c => c[0]));
        Assert.Equal(new[] { "w249", "w459", "w599" }, chunks.Select(c => c[^1]));
    }

    [Fact]
    public async Task StoredChunksAreFoundByNearestEmbedding()
    {
        await WithDatabase(async path =>
        {
            await ArticleChunkStorage.LoadAsync(path);
            var updated = new DateTime(2024, 5, 1, 0, 0, 0, DateTimeKind.Utc);
            await ArticleChunkStorage.SaveChunkAsync(new ArticleChunk { Title = "Photos", SourceUrl = "https://help/photos", UpdatedAt = updated, Text = "Copy photos to the PC.", Embedding = [1f, 0f, 0f] });
            await ArticleChunkStorage.SaveChunkAsync(new ArticleChunk { Title = "Music", SourceUrl = "https://help/music", UpdatedAt = updated, Text = "Copy music to iTunes.", Embedding = [0f, 1f, 0f] });
            await ArticleChunkStorage.SaveChunkAsync(new ArticleChunk { Title = "Music", SourceUrl = "https://help/music", UpdatedAt = updated, Text = "Play music.", Embedding = [0f, 0.6f, 0.8f] });

            // Against the query (0.1, 0.9, 0), the first Music chunk is nearly parallel (cosine
            // about 0.99), Play music follows (about 0.60) and Photos is far off (about 0.11), so
            // topK 2 yields the two music chunks in that order.
            var found = await ArticleIndex.Search([0.1f, 0.9f, 0f], topK: 2);

            Assert.Equal(new[] { "Copy music to iTunes.", "Play music." }, found.Select(r => r.Chunk.Text));
            Assert.Equal("https://help/music", found[0].Chunk.SourceUrl);
            // Both Music chunks share one URL, so three chunks make two sources.
            Assert.Equal(2, await ArticleChunkStorage.GetSourceCountAsync());
        });
    }

    [Fact]
    public async Task AnOldDatabaseIsMovedToTheSourceTable()
    {
        await WithDatabase(async path =>
        {
            using (var connection = new SqliteConnection($"Data Source={path}"))
            {
                connection.Open();
                using var command = connection.CreateCommand();
                // The old layout stores title and URL on every chunk row, including one row with
                // neither.
                command.CommandText = @"CREATE TABLE ArticleChunks (Id INTEGER PRIMARY KEY AUTOINCREMENT, Title TEXT, SourceUrl TEXT, UpdatedAt TEXT, Text TEXT, Embedding TEXT);
                    INSERT INTO ArticleChunks (Title, SourceUrl, Text, Embedding) VALUES
                    ('Files', 'https://help/files', 'a', '[1]'), ('Files', 'https://help/files', 'b', '[1]'), ('Calls', 'https://help/calls', 'c', '[1]'), (NULL, NULL, 'd', '[1]');";
                command.ExecuteNonQuery();
            }
            // Clearing the pools makes the setup connection let go of the file before LoadAsync
            // opens it.
            SqliteConnection.ClearAllPools();

            await ArticleChunkStorage.LoadAsync(path);

            Assert.Equal(1.01, await ArticleChunkStorage.GetVersionAsync());
            var files = await ArticleChunkStorage.GetSourceByUrlAsync("https://help/files");
            Assert.Equal("Files", files!.Title);
            // The two rows that shared the Files URL end up as chunks of one source.
            Assert.Equal(new[] { "a", "b" }, (await ArticleChunkStorage.GetChunksBySourceIdAsync(files.Id)).Select(c => c.Text));
            // A chunk the move left without a source is still found.
            Assert.Equal(4, (await ArticleIndex.Search([1f], topK: 4)).Length);
        });
    }

    private static async Task WithDatabase(Func<string, Task> test)
    {
        var dir = Directory.CreateTempSubdirectory("ai-tools-");
        try
        {
            await test(Path.Combine(dir.FullName, "knowledge.db"));
        }
        finally
        {
            // Pooled connections can keep the database file open, which would make deleting the
            // folder fail.
            SqliteConnection.ClearAllPools();
            dir.Delete(true);
        }
    }
}
