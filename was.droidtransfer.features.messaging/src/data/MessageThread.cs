using was.droidtransfer.features.data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace was.droidtransfer.features.messaging.data
{
    /// <summary>
    /// Contains information about a message thread/conversation
    /// </summary>
    public class MessageThread : ICloneable
    {
        public IMessageConversation Conversation { get; private set; }

        /// <summary>
        /// Kept sorted with day-divider entries mixed in once SortMessages has run.
        /// </summary>
        public List<IMessageDetail> Messages { get; private set; }

        /// <summary>
        /// Date filter that was applied when retrieving this thread
        /// </summary>
        public DateFilterOptions DateFilter { get; set; }

        /// <summary>
        /// Search term that was applied when retrieving this thread
        /// </summary>
        public string SearchTerm { get; set; }

        /// <summary>
        /// Returns true if the thread has any attachments
        /// </summary>
        public bool HasAttachments => Messages.Any(m => m.ContainsContent && (m.HasContentOfType(MessageContentType.Image) ||
            m.HasContentOfType(MessageContentType.Video) || m.HasContentOfType(MessageContentType.Audio) || m.HasContentOfType(MessageContentType.Contact)));

        /// <summary>
        /// Returns true if there are any images
        /// </summary>
        public bool HasImages => Messages.Any(m => m.HasContentOfType(MessageContentType.Image));

        /// <summary>
        /// Returns true if there are any videos
        /// </summary>
        public bool HasVideos => Messages.Any(m => m.HasContentOfType(MessageContentType.Video));

        /// <summary>
        /// Returns true if the thread contains any received messages
        /// </summary>
        public bool HasReceivedMessages => Messages.Any(m => m.Direction == MessageDirection.Receive);

        public MessageThread(IMessageConversation conversation)
        {
            Conversation = conversation;
            Messages = new List<IMessageDetail>();
        }

        private MessageThread(IMessageConversation conversation, List<IMessageDetail> messages)
        {
            Conversation = conversation;
            // Copies the list, so a clone can be sorted or filtered without changing the original,
            // though the message objects are shared.
            Messages = messages.ToList();
        }

        /// <summary>
        /// Sorts the messages chronologically, in the given order (the thread view passes the
        /// user's setting; an export takes the default, oldest first)
        /// </summary>
        public void SortMessages(MessageSortOption sortOrder = MessageSortOption.OldestToNewest)
        {
            // Ties on date are broken by id in the same direction, giving a stable order for
            // messages with equal timestamps.
            var sortedMessages = sortOrder == MessageSortOption.OldestToNewest
                ? Messages.OrderBy(m => m.Date).ThenBy(m => m.Id).ToList()
                : Messages.OrderByDescending(m => m.Date).ThenByDescending(m => m.Id).ToList();

            // Dividers are inserted into the sorted copy before it replaces Messages, so the
            // visible list is never left half-built.
            InsertDayDividers(sortedMessages);

            Messages.Clear();
            Messages.AddRange(sortedMessages);
        }

        /// <summary>
        /// Inserts a day divider before the first message of each day that has content
        /// </summary>
        private static void InsertDayDividers(List<IMessageDetail> messages)
        {
            try
            {
                // Remove existing day dividers
                messages.RemoveAll(m => m.IsDateSeparator);

                // Insert day dividers
                var dividerIndexes = new List<(int Index, DateTime Date)>();
                var lastDate = DateTime.MinValue;

                var i = 0;
                foreach (var m in messages)
                {
                    try
                    {
                        // Messages with no body and no attachment get no divider and don't start a
                        // new day, but still count toward the index.
                        if (!m.ContainsContent && string.IsNullOrWhiteSpace(m.MessageText))
                            continue;

                        var d = m.Date.Date;
                        if (d != lastDate)
                        {
                            lastDate = d;
                            dividerIndexes.Add((i, m.Date));
                        }
                    }
                    finally
                    {
                        // Incremented in finally so skipped messages still move the index, keeping
                        // it aligned with the list.
                        i++;
                    }
                }

                // Inserting from the back keeps earlier recorded indexes valid; e.g. dividers at 0
                // and 3 go in at 3 first, then at 0.
                for (var d = dividerIndexes.Count - 1; d >= 0; d--)
                {
                    messages.Insert(dividerIndexes[d].Index, new DateSeparatorMessage(dividerIndexes[d].Date));
                }
            }
            catch (Exception) { }
        }

        public MessageThread Clone()
        {
            var other = new MessageThread(Conversation, Messages)
            {
                DateFilter = DateFilter,
                SearchTerm = SearchTerm
            };

            return other;
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
