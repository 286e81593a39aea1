/*
 * Ranks every stored chunk embedding by cosine similarity to the query embedding and keeps the
 * best topK. It then loads each of those chunks by id and returns them with their scores, highest
 * first. A store with no chunks gives an empty array.
 */
namespace was.ai.tools;

public sealed class ArticleIndex
{
	public static async Task<ArticleSearchChunkResult[]> Search(   float[] queryEmbedding,   int topK   = 5 )
	{
		 var chunkIdsAndEmbeddings = await ArticleChunkStorage.GetAllChunkIdsAndEmbeddings();

		 if ( chunkIdsAndEmbeddings.Count == 0 )
			return Array.Empty<ArticleSearchChunkResult>();

		 var topMatches = chunkIdsAndEmbeddings.Select( c => ( c, CosineSimilarity( queryEmbedding, c.Embedding ) ) )
			 .OrderByDescending( x => x.Item2 )
			 .Take( topK )
			 .ToArray();

		 var foundChunks = new List<ArticleSearchChunkResult>();
		foreach ( var result in topMatches )
		{
			var chunk = await ArticleChunkStorage.GetChunkFromIdAsync( result.c.Id );
			// A chunk whose lookup by id returns null is dropped, so the result can hold fewer
			// than topK entries.
			if ( chunk != null )
			{
				foundChunks.Add( new ArticleSearchChunkResult( chunk, result.Item2 ) );
			}
		}

		 return foundChunks.ToArray();
	}
	 static float CosineSimilarity( float[] a, float[] b )
	 {
		  double dot = 0, magA = 0, magB = 0;
		  // The loop runs over a's length, so b must have at least as many elements as a.
		  for ( int i = 0; i < a.Length; i++ )
		  {
			  dot += a[i] * b[i];
			  magA += a[i] * a[i];
			  magB += b[i] * b[i];
		  }
		  return ( float )( dot / ( Math.Sqrt( magA ) * Math.Sqrt( magB ) ) );
	 }
}

public class ArticleSearchChunkResult
{
	public ArticleSearchChunkResult( ArticleChunk chunk, float score )
	{
		Chunk = chunk;
		Score = score;
	}

	public ArticleSearchChunkResult()
	{
	}

	public ArticleChunk Chunk { get; set; }
	public float Score { get; set; }
}
