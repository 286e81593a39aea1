/*
 * Generates one 1024x1024 image from a text description through an OpenAI image client on an Azure
 * endpoint. The returned bytes are turned into a XAML BitmapImage on the dispatcher's thread.
 * Listeners get "completed" on success. On any failure inside the request they get "blocked" and
 * the method returns null. Question answering is not supported.
 */
using System.ClientModel;
using Azure;
using Microsoft.UI.Xaml.Media.Imaging;
using OpenAI;
using OpenAI.Images;

namespace was.ai.tools
{
	public class AzureImageGeneration : Model, IModel
	{
		private AzureKeyCredential? _azureKeyCredential;
		private ImageClient? _client;
		public string ApiKey
		{
			set
			{
				_azureKeyCredential = string.IsNullOrEmpty( value ) ? null : new AzureKeyCredential( value );
			}
		}
		public BinaryData? BitmapBinaryData { get; private set; }
		public AzureImageGeneration()
		{
			ModelEndpoint = "https://image-resource.example/openai/v1/";
			ApiKey = "YOUR_AZURE_API_KEY";
			ModelName = "FLUX.1-Kontext-pro";
			AppName = "not important";
		}

		public async Task< Microsoft.UI.Xaml.Media.ImageSource> GenerateImage( string description, Microsoft.UI.Dispatching.DispatcherQueue dispatcherQueue )
		{
			// This configuration check sits outside the try, so its exception reaches the caller
			// instead of becoming "blocked".
			if ( _azureKeyCredential == null || string.IsNullOrEmpty( ModelEndpoint ) )
			{
				throw new InvalidOperationException( "Azure Image Generation Model is not properly configured." );
			}
			try
			{
				if ( _client == null )
				{
					// The client is built once and then reused. It passes a fixed model name
					// rather than ModelName.
					_client = new ImageClient( "FLUX.1-Kontext-pro",
						_azureKeyCredential,
						new OpenAIClientOptions
						{
							Endpoint = new Uri( ModelEndpoint ?? "" ),
						} );
				}
				var imageGenerationOptions = new ImageGenerationOptions
				{
					Size = GeneratedImageSize.W1024xH1024,
				};
				ClientResult<GeneratedImage> image = await _client.GenerateImageAsync( description, imageGenerationOptions );
				// The raw bytes stay available through BitmapBinaryData after the call.
				BitmapBinaryData = image.Value.ImageBytes;
				Microsoft.UI.Xaml.Media.ImageSource? bmp = null;
				using MemoryStream ms = new MemoryStream( BitmapBinaryData.ToArray() );
				var tcs = new TaskCompletionSource<Microsoft.UI.Xaml.Media.ImageSource>();
				// XAML images have to be created on the UI thread, so decoding runs on the
				// dispatcher. The TaskCompletionSource carries the bitmap or the exception back to
				// this method. The using-declared stream stays open until the await below
				// completes.
				dispatcherQueue.TryEnqueue( async () =>
				{
					try
					{
						var bitmapImage = new BitmapImage();
						ms.Position = 0;
						await bitmapImage.SetSourceAsync( ms.AsRandomAccessStream() );
						tcs.SetResult( bitmapImage );

					}
					catch ( Exception ex )
					{
						tcs.SetException( ex );
					}
				} );
				bmp = await tcs.Task;
				OnContentUpdate?.Invoke( this, "completed" );
				return bmp!;
			}
			catch ( Exception )
			{
				// Any exception, including one rethrown from the dispatcher callback, ends here
				// and makes the method return null.
				OnContentUpdate?.Invoke( this, "blocked" );
			}
			return null!;
		}
		public Task AskQuestionAsync( string userQuestion, List<ArticleSearchChunkResult> contextChunks, bool citeSources = false, string? promptAddition = null )
		{
			throw new NotSupportedException( "Image generation does not answer questions." );
		}
		public void ClearHistory()
		{
		}
	}
}
