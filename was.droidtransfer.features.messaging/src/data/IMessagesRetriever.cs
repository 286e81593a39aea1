/*
 * Loads the conversation list with optional progress reporting, then checks or fetches one
 * conversation's messages described by a MessageConversationQuery; thread loading is cancellable.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using was.droidtransfer.features.copying;

namespace was.droidtransfer.features.messaging.data {
  public interface IMessagesRetriever {
    Task<List<IMessageConversation>> GetConversationsAsync(ProgressNotifier progressNotifier = null);
    Task<bool> ConversationHasMessagesAsync(MessageConversationQuery query);
    Task<MessageThread> GetMessageThreadAsync(MessageConversationQuery query, CancellationToken cancellationToken);
  }
}
