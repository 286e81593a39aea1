/*
 * Bundles a conversation with an optional date filter, search term and cancellation token, and
 * normalises the filter and search term once in the constructor so consumers can read them
 * directly.
 */
using was.droidtransfer.features.data;
using System.Threading;

namespace was.droidtransfer.features.messaging.data
{
    /// <summary>
    /// Request for conversation message details
    /// </summary>
    public class MessageConversationQuery
    {
        public IMessageConversation Conversation { get; }
        public DateFilterOptions DateFilter { get; }
        public string SearchTerm { get; }
        public CancellationToken CancellationToken { get; }

        public MessageConversationQuery(IMessageConversation conversation, DateFilterOptions dateFilter = null, string searchTerm = null, CancellationToken cancellationToken = default)
        {
            Conversation = conversation;

            // Only a filter with both bounds set and start after end is rebuilt. A filter with one
            // bound, or already in order, is kept as given.
            if (dateFilter != null && dateFilter.StartDate.HasValue && dateFilter.EndDate.HasValue && dateFilter.StartDate.Value > dateFilter.EndDate.Value)
            {
                // The old end is passed first and the old start second, so the rebuilt filter runs
                // from the earlier to the later bound.
                DateFilter = new DateFilterOptions(dateFilter.EndDate.Value, dateFilter.StartDate.Value);
            }
            else
            {
                DateFilter = dateFilter;
            }

            // Blank or whitespace-only terms become null, so consumers need only a null check.
            SearchTerm = string.IsNullOrWhiteSpace(searchTerm) ? null : searchTerm;
            CancellationToken = cancellationToken;
        }
    }
}
