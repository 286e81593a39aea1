/*
 * Sets the request timeout on an OllamaApiClient by writing its private HttpClient field through
 * reflection. It returns the same client so calls can be chained.
 */
using System.Net.Http;
using System.Reflection;

namespace was.ai.tools
{
	public static class OllamaApiClientExtensions
	{
		public static OllamaSharp.OllamaApiClient SetTimeout( this OllamaSharp.OllamaApiClient client, TimeSpan timeout )
		{
			ArgumentNullException.ThrowIfNull( client, nameof( client ) );
			if ( timeout <= TimeSpan.Zero )
			{
				throw new ArgumentOutOfRangeException( nameof( timeout ), "Timeout must be greater than zero." );
			}

			// If the field is missing or does not hold an HttpClient, this throws instead of
			// silently leaving the timeout unchanged.
			var httpClientField = typeof( OllamaSharp.OllamaApiClient ).GetField( "_client", BindingFlags.Instance | BindingFlags.NonPublic );
			var httpClient = httpClientField?.GetValue( client ) as HttpClient;

			if ( httpClient != null )
			{
				// HttpClient refuses a Timeout change once it has started sending requests, so
				// call this before the client is first used.
				httpClient.Timeout = timeout;
			}
			else
			{
				throw new InvalidOperationException( "Unable to access the internal HttpClient of OllamaApiClient. The OllamaSharp library structure may have changed." );
			}

			return client;
		}
	}
}
