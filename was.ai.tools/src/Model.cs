/*
 * Base settings shared by the models: endpoint, model name, app name and a content callback.
 * IsConfigured needs all three strings to be non-empty, and context chunks are joined as text plus
 * source separated by "---" lines.
 */
namespace was.ai.tools
{
	public class Model()
	{
		internal string ContextStringFromTopKChuncks( List<ArticleSearchChunkResult> contextChunks )
		{
			return string.Join( "\n\n---\n\n", contextChunks.Select( h => $"{h.Chunk?.Text}\nSource: {h.Chunk?.SourceUrl}\n" ) );
		}
		public string ModelEndpoint { internal get; set; }
		public string ModelName { internal get; set; }
		public string AppName { internal get; set; }
		public EventHandler<string>? OnContentUpdate { get; set; }

		public bool IsConfigured => !string.IsNullOrEmpty( ModelEndpoint ) && !string.IsNullOrEmpty( ModelName ) && !string.IsNullOrEmpty( AppName );

	}
}
