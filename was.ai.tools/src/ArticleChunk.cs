namespace was.ai.tools;

/// <summary>
/// One stored passage of an article: its text and embedding, with the title, URL and update time
/// of the source it came from.
/// </summary>
public class ArticleChunk
{
	public string Title { get; set; } = "";
	public string Text { get; set; } = "";
	public string SourceUrl { get; set; } = "";
	public DateTime UpdatedAt { get; set; }
	public float[] Embedding { get; set; } = Array.Empty<float>();
}
