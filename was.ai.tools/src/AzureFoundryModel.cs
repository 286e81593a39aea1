/*
 * Streams chat answers from an Azure AI Inference endpoint, grounded in retrieved article chunks.
 * The message list lives across calls. The first call, or the first call after ClearHistory,
 * builds the system prompt. Every call puts a fresh context message at index 1 and appends the
 * user question. The streamed answer is appended as an assistant turn. Each text fragment is
 * passed to OnContentUpdate as it arrives, and the client is created on first use.
 */
using Azure;
using Azure.AI.Inference;

namespace was.ai.tools
{
	public class AzureFoundryModel : Model, IModel
	{
		private AzureKeyCredential? _azureKeyCredential;
		private ChatCompletionsClient? client;
		public event EventHandler? OnContentFilterTriggered;
		public string ApiKey
		{
			set
			{
				// A null or empty key clears the credential, which makes IsConfigured false.
				_azureKeyCredential = string.IsNullOrEmpty( value ) ? null : new AzureKeyCredential( value );
			}
		}

		public AzureFoundryModel()
		{
			_chatRequestsMessages = new List<ChatRequestMessage>();
		}

		public bool IsConfigured => base.IsConfigured && _azureKeyCredential != null;
		private List<ChatRequestMessage>? _chatRequestsMessages;

		public async Task AskQuestionAsync( string userQuestion, List<ArticleSearchChunkResult> contextChunks, bool citeSources = false, string? systemPromptAddition = null)
		{
			if ( !IsConfigured || ModelEndpoint == null )
			{
				OnContentUpdate?.Invoke( this, "Azure Foundry Model is not properly configured." );
				throw new InvalidOperationException( "Azure Foundry Model is not properly configured." );
			}

			if ( client == null )
			{
				client = new ChatCompletionsClient( new Uri( ModelEndpoint ), _azureKeyCredential, new AzureAIInferenceClientOptions( AzureAIInferenceClientOptions.ServiceVersion.V2024_05_01_Preview ) );
			}

			// The system prompt joins the base rules, the optional citation instruction, a blank
			// line and systemPromptAddition into one message.
			if ( _chatRequestsMessages?.Count == 0 )
			{
				string citeSourcesPrompt = citeSources ? "Answer (if you know the answer, list https sources at the end in the form of a bulleted list. Do not show sources that start with 'text-file' or references to text files. Add a link icon at the end of each source url):" : "";
				_chatRequestsMessages.Add( new ChatRequestSystemMessage( string.Concat( $"You are a helpful assistant for the {AppName} application running on a PC." +
				$"The user has already installed {AppName} on a PC - dont tell them to download it again" +
				$"You will only answer questions about {AppName} and only use the context given here.+" +
				$"You MUST NEVER answer from your own knowledge UNDER ANY CIRCUMSTANCES." +
				$"If you cannot find the answer from the the context, simply say you do not know and offer to answer another question about {AppName}." +
				$"Do not make up references that you have not been given and do not reference text files as sources.", citeSourcesPrompt,
				"\n\n",
				systemPromptAddition
				 ) ) );
			}
			// When an addition is given, it is also appended as a separate system message on every
			// call.
			if ( systemPromptAddition != null )
			{
				_chatRequestsMessages?.Add( new ChatRequestSystemMessage( systemPromptAddition ) );
			}
			// This drops whatever sits at index 1, so only the newest context stays. For example,
			// [system, context1, user1, assistant1] becomes [system, user1, assistant1] before
			// context2 is inserted at index 1.
			if ( _chatRequestsMessages.Count > 1 )
			{
				_chatRequestsMessages.RemoveAt( 1 );
			}
			_chatRequestsMessages.Insert( 1, new ChatRequestSystemMessage( "Context: " + ContextStringFromTopKChuncks( contextChunks ) ) );
			_chatRequestsMessages.Add( new ChatRequestUserMessage( "Question: " + userQuestion ) );
			var completionOptions = new ChatCompletionsOptions()
			{
				Temperature = 0.8f,
				NucleusSamplingFactor = 0.1f,
				PresencePenalty = 0.0f,
				FrequencyPenalty = 0.0f,
				Model = ModelName,
				Messages = _chatRequestsMessages
			};
			string fullResponse = "";
			try
			{
				StreamingResponse<StreamingChatCompletionsUpdate> streamingChatCompletions = await client.CompleteStreamingAsync( completionOptions );
				// Empty fragments are skipped. Each non-empty fragment is sent to listeners at
				// once and also collected, so the whole answer can be stored afterwards.
				await foreach ( StreamingChatCompletionsUpdate chatUpdate in streamingChatCompletions )
				{
					if ( !string.IsNullOrEmpty( chatUpdate.ContentUpdate ) )
					{
						OnContentUpdate?.Invoke( this, chatUpdate.ContentUpdate );
						fullResponse += chatUpdate.ContentUpdate;
					}
				}
			}
			catch ( Exception ex )
			{
				// A content-filter rejection raises OnContentFilterTriggered and leaves the
				// history without an assistant turn; any other failure is passed on to the caller
				// without storing an assistant turn.
				if ( ex is RequestFailedException requestFailedException && requestFailedException.ErrorCode == "content_filter" )
				{
					OnContentFilterTriggered?.Invoke( this, EventArgs.Empty );
					return;
				}
				throw;
			}
			// The assistant turn is stored only once the stream has finished without an exception.
			_chatRequestsMessages.Add( new ChatRequestAssistantMessage( fullResponse ) );
			await Task.CompletedTask;
		}
		public void ClearHistory()
		{
			_chatRequestsMessages?.Clear();
		}
	}
}
