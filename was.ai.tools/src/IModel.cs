namespace was.ai.tools;

/// <summary>
/// Implementations send the answer through their own update event, not a return value. The returned
/// task completes once the whole answer has been delivered. Successive calls on the same instance
/// may share conversation history until ClearHistory is called.
/// </summary>
internal interface IModel
{
    /// <summary>
    /// Asynchronously answers a user's question using the chatbot model, optionally including context chunks and specified prompts.
    /// </summary>
    /// <remarks>This method is typically used to generate responses from a conversational AI model based on user input and provided context. The response
    /// may incorporate specified prompts or context chunks to enhance relevance and accuracy.</remarks>
    /// <param name="userQuestion">The question entered by the user to be sent to the model.</param>
    /// <param name="contextChunks">A list of context segments to provide additional information for answering the question.</param>
    /// <param name="citeSources">true to include citations to sources in the response; otherwise, false. The default is false.</param>
    /// <param name="promptAddition">An optional text appended to the question sent to the model. If null, nothing is appended.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    public Task AskQuestionAsync(string userQuestion, List<ArticleSearchChunkResult> contextChunks, bool citeSources = false,
        string? promptAddition = null);

    /// <summary>
    /// Clears the history of all conversations with the model
    /// </summary>
    public void ClearHistory();
}
