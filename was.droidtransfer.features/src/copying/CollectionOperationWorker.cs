namespace was.droidtransfer.features.copying
{
    using System;
    using System.IO;
    using System.Collections.Generic;
    using was.std.android.contacts.data;

    /// <summary>
    /// Class for copying and reporting on the copy process of items in the item queue.
    /// </summary>
    public class CollectionOperationWorker<T>
    {
        private EventHandler<CopyEventArgs> onItemCopied;
        private EventHandler<CopyEventArgs> onAllItemsCopied;
        private EventHandler<CopyEventArgs> onStartCopyingItem;
        private EventHandler onErrorCopyingItem;

        private string _destinationPath;
        private int totalItemCount;
        private int numberOfItemsCopied;
        private int successCount;
        private int failureCount;
        private bool _requestCancelOperation;
        private Queue<T>? _itemQueue;

        /// <summary>
        /// Fires when an individual item copy operation is complete
        /// </summary>
        public event EventHandler<CopyEventArgs> OnItemCopied
        {
            add
            {
                // Lock-free add: snapshot the delegate, build the combined list, and publish it
                // only if no other thread changed the field meanwhile; otherwise retry with the
                // newer value.
                var oldEvent = this.onItemCopied;
                EventHandler<CopyEventArgs> tempEvent;

                do
                {
                    tempEvent = oldEvent;
                    var newEvent = (EventHandler<CopyEventArgs>)Delegate.Combine(tempEvent, value);
                    // CompareExchange returns the value it found. If that differs from the
                    // snapshot, another subscriber won the race and the loop rebuilds from the new
                    // list, so no handler is lost.
                    oldEvent = System.Threading.Interlocked.CompareExchange(ref this.onItemCopied, newEvent, tempEvent);
                } while (oldEvent != tempEvent);
            }
            remove
            {
                var oldEvent = this.onItemCopied;
                EventHandler<CopyEventArgs> tempEvent;

                do
                {
                    tempEvent = oldEvent;
                    // Delegate.Remove returns null when the last handler is removed, which leaves
                    // the field null and makes the null-conditional invokes below skip raising.
                    var removeEvent = (EventHandler<CopyEventArgs>)Delegate.Remove(tempEvent, value);
                    oldEvent = System.Threading.Interlocked.CompareExchange(ref this.onItemCopied, removeEvent, tempEvent);
                } while (oldEvent != tempEvent);
            }
        }

        /// <summary>
        /// Fires when the specified queue is empty and all items have been copied
        /// </summary>
        public event EventHandler<CopyEventArgs> OnAllItemsCopied
        {
            add
            {
                // Same compare-and-swap retry pattern as OnItemCopied, applied to the
                // all-items-copied delegate.
                var oldEvent = this.onAllItemsCopied;
                EventHandler<CopyEventArgs> temp;

                do
                {
                    temp = oldEvent;
                    var newEvent = (EventHandler<CopyEventArgs>)Delegate.Combine(temp, value);
                    oldEvent = System.Threading.Interlocked.CompareExchange(ref this.onAllItemsCopied, newEvent, temp);
                } while (oldEvent != temp);
            }
            remove
            {
                var oldEvent = this.onAllItemsCopied;
                EventHandler<CopyEventArgs> temp;

                do
                {
                    temp = oldEvent;
                    var removeEvent = (EventHandler<CopyEventArgs>)Delegate.Remove(temp, value);
                    oldEvent = System.Threading.Interlocked.CompareExchange(ref this.onAllItemsCopied, removeEvent, temp);
                } while (oldEvent != temp);
            }
        }

        /// <summary>
        /// Fires when a copy operation has begun
        /// </summary>
        public event EventHandler<CopyEventArgs> OnStartCopyingItem
        {
            add
            {
                // Same compare-and-swap retry pattern as OnItemCopied, applied to the
                // start-copying delegate.
                var oldEvent = this.onStartCopyingItem;
                EventHandler<CopyEventArgs> temp;

                do
                {
                    temp = oldEvent;
                    var newEvent = (EventHandler<CopyEventArgs>)Delegate.Combine(temp, value);
                    oldEvent = System.Threading.Interlocked.CompareExchange(ref this.onStartCopyingItem, newEvent, temp);
                } while (oldEvent != temp);
            }
            remove
            {
                var oldEvent = this.onStartCopyingItem;
                EventHandler<CopyEventArgs> temp;

                do
                {
                    temp = oldEvent;
                    var removeEvent = (EventHandler<CopyEventArgs>)Delegate.Remove(temp, value);
                    oldEvent = System.Threading.Interlocked.CompareExchange(ref this.onStartCopyingItem, removeEvent, temp);
                } while (oldEvent != temp);
            }
        }

        /// <summary>
        /// Fires when an error occurs during a copy operation
        /// </summary>
        public event EventHandler OnErrorCopyingItem
        {
            add
            {
                // Same compare-and-swap retry pattern, using the non-generic EventHandler because
                // error notifications carry plain EventArgs.
                var oldEvent = this.onErrorCopyingItem;
                EventHandler temp;

                do
                {
                    temp = oldEvent;
                    var newEvent = (EventHandler)Delegate.Combine(temp, value);
                    oldEvent = System.Threading.Interlocked.CompareExchange(ref this.onErrorCopyingItem, newEvent, temp);
                } while (oldEvent != temp);
            }
            remove
            {
                var oldEvent = this.onErrorCopyingItem;
                EventHandler temp;

                do
                {
                    temp = oldEvent;
                    var removeEvent = (EventHandler)Delegate.Remove(temp, value);
                    oldEvent = System.Threading.Interlocked.CompareExchange(ref this.onErrorCopyingItem, removeEvent, temp);
                } while (oldEvent != temp);
            }
        }

        /// <summary>
        /// Gets or sets the destination path for copying. Must be a valid directory, not a file.
        /// </summary>
        public string DestinationPath
        {
            get { return this._destinationPath; }
            set { this._destinationPath = value; }
        }

        /// <summary>
        /// Gets the total item count.
        /// </summary>
        public int TotalItemCount
        {
            get { return this.totalItemCount; }
            protected set { this.totalItemCount = value; }
        }

        /// <summary>
        /// Gets the number of items copied.
        /// </summary>
        public int NumberOfItemsCopied
        {
            get { return this.numberOfItemsCopied; }
            protected set { this.numberOfItemsCopied = value; }
        }

        /// <summary>
        /// Gets the number of successful copy operations.
        /// </summary>
        public int SuccessCount
        {
            get { return this.successCount; }
            protected set { this.successCount = value; }
        }

        /// <summary>
        /// Gets the number of failed copy operations.
        /// </summary>
        public int FailureCount
        {
            get { return this.failureCount; }
            protected set { this.failureCount = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the an external caller has requested a cancel.
        /// </summary>
        protected bool RequestCancelOperation
        {
            get { return this._requestCancelOperation; }
            set { this._requestCancelOperation = value; }
        }

        /// <summary>
        /// Gets or sets the queue of items to be copied.
        /// </summary>
        protected Queue<T> ItemQueue
        {
            get { return this._itemQueue; }
            set { this._itemQueue = value; }
        }

        /// <summary>
        /// Cancel the current copy process
        /// </summary>
        public virtual void CancelOperation()
        {
            // This only sets a flag; whatever drains ItemQueue must check RequestCancelOperation
            // between items for it to have any effect.
            this.RequestCancelOperation = true;
        }

        protected virtual void OnCopyItemStart(object? sender, CopyEventArgs e)
        {
            // Handlers always receive this worker as the sender, whatever sender was passed in, so
            // subscribers see a consistent source.
            this.onStartCopyingItem?.Invoke(this, e);
        }

        protected virtual void OnCopyItemError(Object? sender, EventArgs e)
        {
            this.onErrorCopyingItem?.Invoke(this, e);
        }

        protected virtual void OnCopyItemComplete(Object? sender, CopyEventArgs e)
        {
            this.onItemCopied?.Invoke(this, e);
        }

        protected virtual void OnAllCopyingComplete(object? sender, CopyEventArgs e)
        {
            this.onAllItemsCopied?.Invoke(this, e);
        }

        /// <summary>
        /// Each call increments exactly one of SuccessCount or FailureCount. Call it once per item,
        /// or the totals drift from the items actually processed.
        /// </summary>
        protected virtual ECopyStatus ValidateCopySuccess(string path)
        {
            try
            {
                if (!File.Exists(path))
                {
                    this.FailureCount++;
                    return ECopyStatus.Fail;
                }

                var fileInfo = new FileInfo(path);
                // A zero-length file counts as a failure, so a copy that only created an empty
                // destination file is reported as Fail.
                if (fileInfo.Length <= 0)
                {
                    this.FailureCount++;
                    return ECopyStatus.Fail;
                }

                this.SuccessCount++;
                return ECopyStatus.OK;
            }
            catch (Exception) // Non-critical exceptions in validation shouldn't stop the whole operation.
            {
                // Any I/O or access exception while checking the file becomes a counted failure
                // instead of propagating to the caller.
                this.FailureCount++;
                return ECopyStatus.Fail;
            }
        }
    }
}
