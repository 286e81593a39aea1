/*
 * Holds an article source's URL, title and update time; its Id starts at -1.
 */
namespace was.ai.tools;

public class ArticleSource
{
	public ArticleSource( string url )
	{
		Url = url;
	}

	public int Id { get; set; } = -1;
	public string Url { get; init; }
	public string Title { get; set; } = "";
	public DateTime UpdatedAt { get; set; }
}
