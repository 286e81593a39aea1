using OllamaSharp;
using OllamaSharp.Models;
using OllamaSharp.Models.Chat;

namespace was.ai.tools;

/// <summary>
/// Holds one chat session per instance. The client and chat are built on the first question and
/// reused, so later questions keep the earlier turns as history.
/// </summary>
public class OllamaModel : Model, IModel
{
    private OllamaApiClient? _ollamaClient;
    private Chat? _chat;

    public OllamaModel()
    {
    }


    public async Task AskQuestionAsync(
        string userQuestion, List<ArticleSearchChunkResult> contextChunks,
        bool citeSources = false, string? promptAddition = null)
    {
        // Validate the model is configured before calling methods
        if (!IsConfigured || ModelEndpoint == null)
        {
            // The message is raised through the update event before throwing, so a listener
            // showing the streamed answer also shows why nothing came back.
            OnContentUpdate?.Invoke(this, "Ollama Model is not properly configured.");
            throw new InvalidOperationException("Ollama Model is not properly configured.");
        }

        var prompt = $"Question: {userQuestion}";
        if (promptAddition != null)
        {
            prompt += $"\n\n{promptAddition}";
        }

        if (_ollamaClient == null)
        {
            // A null model name is passed as an empty string. The five-minute timeout allows for
            // slow local generation of long answers.
            _ollamaClient = new OllamaApiClient(new Uri(ModelEndpoint), ModelName ?? "")
                .SetTimeout(TimeSpan.FromMinutes(5));

            _chat = new Chat(_ollamaClient)
            {
                // Configure temperature to make responses more predictable
                Options = new RequestOptions
                {
                    Temperature = 0.3f, // Lower temperature for more factual responses
                    TopP = 0.1f // Lower top_p for more focused responses  
                }
            };
        }

        // Add system instruction about using only provided context
        if (_chat?.Messages?.Count == 0)
        {
            // The system prompt is added only when the history is empty: on the first question and
            // after ClearHistory.
            _chat.Messages.Add(new Message(ChatRole.System,
                $"You are a helpful assistant for the {AppName} application." +
                $"The user has already installed {AppName} - dont tell them to download it again" +
                $"You will only answer questions about {AppName} and only use the context given here.+" +
                $"You MUST NEVER answer from your own knowledge UNDER ANY CIRCUMSTANCES." +
                $"If you cannot find the answer from the the context, simply say you do not know and offer to answer another question about {AppName}." +
                $"Do not make up URLs as references that you have not been given and do not reference text files as sources."
            ));
        }

        // Remove previous context message if it exists (keep only one context per conversation)
        if (_chat?.Messages.Count > 1)
        {
            // The first message is the system instruction, so we remove anything after it
            _chat.Messages.RemoveAt(1);
        }

        // Index 1 always holds the current context message, just after the system prompt. The
        // removal above drops the previous one, so each question is answered from its own
        // retrieved chunks and not from older ones.
        _chat?.Messages.Insert(1, new Message(ChatRole.System,
            $"Context: {ContextStringFromTopKChuncks(contextChunks)}"));

        // Each token is forwarded as it arrives. The task completes only after the whole answer
        // has streamed.
        await foreach (var answerToken in _chat!.SendAsync(prompt))
        {
            OnContentUpdate?.Invoke(this, answerToken);
        }
    }

    public void ClearHistory()
    {
        // This also removes the system prompt, and the next question adds it again.
        _chat?.Messages.Clear();
    }
}
