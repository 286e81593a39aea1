namespace was.ai.tools;

/// <summary>
/// A utility class for splitting text into chunks with configurable word count constraints and overlap
/// </summary>
/// <remarks>
/// This class provides methods to break large text content into smaller, manageable chunks
/// based on word count, with support for overlapping chunks to maintain context between segments.
/// Useful for processing large documents in NLP applications or for creating context windows.
/// </remarks>
public static class TextChunker
{
    /// <summary>
    /// Splits the specified text into chunks of approximately the specified maximum number of words, with optional overlap between chunks.
    /// </summary>
    /// <param name="text">The input text to split. If null, empty, or consists only of whitespace, no chunks are returned.</param>
    /// <param name="maxWords">The maximum number of words per chunk. Must be greater than 0. Default is 250.</param>
    /// <param name="overlapWords">The number of words to overlap between consecutive chunks. Must be less than <paramref name="maxWords"/>. Default is 40.</param>
    /// <returns>An enumerable collection of text chunks, each containing up to the specified number of words.</returns>
    public static IEnumerable<string> Chunk(string text, int maxWords = TextChunkerOptions.DefaultMaxWords, int overlapWords = TextChunkerOptions.DefaultOverlapWords)
    {
        // The method is an iterator, so this check and all the splitting run only when the result
        // is enumerated.
        if (string.IsNullOrWhiteSpace(text))
            yield break;

        // Any run of spaces, tabs or line breaks counts as one separator, so the chunks are
        // rejoined with single spaces and lose the original line breaks.
        var words = text.Split(new[] { ' ', '\n', '\r', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        int start = 0;

        while (start < words.Length)
        {
            // The last chunk may be shorter than maxWords.
            int end = Math.Min(start + maxWords, words.Length);
            yield return string.Join(" ", words[start..end]).Trim();

            // Stops once a chunk reaches the final word, so the tail is never repeated as a chunk
            // made only of overlap.
            if (end == words.Length) break;
            // Each next chunk starts overlapWords before the previous end. For 600 words at 250/40
            // the chunks span 0-250, 210-460 and 420-600. The start + 1 floor keeps the loop
            // moving forward even when overlapWords is at least maxWords or negative.
            start = Math.Max(end - overlapWords, start + 1);
        }
    }

    /// <summary>
    /// Splits the specified text into chunks according to the provided options.
    /// </summary>
    /// <param name="text">The input text to be chunked. Cannot be null or empty.</param>
    /// <param name="options">The configuration options that determine how the text should be chunked.</param>
    /// <returns>An enumerable collection of text chunks based on the specified options.</returns>
    public static IEnumerable<string> Chunk(string text, TextChunkerOptions options)
    {
        // The option values are passed through without checks, so they follow the same rules as
        // the overload above.
        return Chunk(text, options.MaxWords, options.OverlapWords);
    }
}

/// <summary>
/// Represents configuration options for text chunking operations.
/// </summary>
/// <remarks>
/// This class encapsulates parameters that control how text is divided into manageable chunks,
/// including maximum words per chunk and overlap between chunks for maintaining context.
/// </remarks>
public class TextChunkerOptions
{
    public const int DefaultMaxWords = 250;
    public const int DefaultOverlapWords = 40;

    /// <summary>
    /// Initializes a new instance of the TextChunkerOptions class with the specified chunking parameters.
    /// </summary>
    /// <param name="maxWords">The maximum number of words allowed in each text chunk. Default is 250.</param>
    /// <param name="overlapWords">The number of words that should overlap between consecutive chunks. Default is 40.</param>
    public TextChunkerOptions(int maxWords = DefaultMaxWords, int overlapWords = DefaultOverlapWords)
    {
        MaxWords = maxWords;
        OverlapWords = overlapWords;
    }

    /// <summary>
    /// Gets or sets the maximum number of words allowed in a single text chunk.
    /// </summary>
    /// <value>
    /// An integer representing the maximum words per chunk. The default value is 250.
    /// </value>
    public int MaxWords { get; set; }

    /// <summary>
    /// Gets or sets the number of words to overlap between consecutive chunks.
    /// </summary>
    /// <value>The number of overlapping words. Default is 40.</value>
    public int OverlapWords { get; set; }

    public override string ToString()
    {
        return $"{{ MaxWords: {MaxWords}, OverlapWords: {OverlapWords} }}";
    }
}
