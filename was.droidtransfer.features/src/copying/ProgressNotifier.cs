namespace was.droidtransfer.features.copying
{
    using Microsoft.UI.Dispatching;
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Progress notifier. Handles all reporting for copying progress, including changing the message and updating the progress bar. 
    /// </summary>
    public class ProgressNotifier : INotifyPropertyChanged
    {
        private PropertyChangedEventHandler? _propertyChanged;
        private EventHandler? _cancellationRequested;

        private string _title = string.Empty;
        private string _message = string.Empty;
        /// <summary>
        /// With the defaults of 0 and a maximum of 100, Progress can be used directly as a
        /// percentage.
        /// </summary>
        private int _progress = 0;
        private int _maxProgress = 100;
        private bool _isIndeterminate = false;
        private bool _canBeCanceled = false;
        private DispatcherQueue? _dispatcherQueue;

        public event PropertyChangedEventHandler? PropertyChanged
        {
            add => _propertyChanged += value;
            remove => _propertyChanged -= value;
        }

        public event EventHandler? CancellationRequested
        {
            add => _cancellationRequested += value;
            remove => _cancellationRequested -= value;
        }

        /// <summary>
        /// Gets or sets the title of the dialog box
        /// </summary>
        public string Title
        {
            get => _title;
            set
            {
                // Skipping unchanged values avoids raising PropertyChanged and, off the UI thread,
                // avoids queuing a redundant dispatch.
                if (_title == value) return;
                _title = value;
                NotifyPropertyChanged(nameof(Title));
            }
        }

        /// <summary>
        /// Gets or sets the message displayed to the user
        /// </summary>
        public string Message
        {
            get => _message;
            set
            {
                if (_message == value) return;
                _message = value;
                NotifyPropertyChanged(nameof(Message));
            }
        }

        /// <summary>
        /// Gets or sets the current progress value
        /// </summary>
        public int Progress
        {
            get => _progress;
            set
            {
                // The equality check uses the raw value while the stored value is clamped. For
                // example, with MaxProgress 100, setting 150 stores 100 and still raises
                // PropertyChanged.
                if (_progress == value) return;
                // Clamps into the range 0 to MaxProgress. With MaxProgress 50, setting 80 stores
                // 50 and setting -5 stores 0.
                _progress = Math.Max(0, Math.Min(value, MaxProgress));
                NotifyPropertyChanged(nameof(Progress));
            }
        }

        /// <summary>
        /// Gets or sets the maximum progress value
        /// </summary>
        public int MaxProgress
        {
            get => _maxProgress;
            set
            {
                if (_maxProgress == value) return;
                // Negative maximums are stored as 0, so the Progress range never inverts.
                _maxProgress = Math.Max(0, value);
                if (_progress > _maxProgress)
                {
                    // Shrinking the maximum pulls the current progress down first. For example,
                    // progress 80 becomes 40 when MaxProgress is set to 40, so the bar never
                    // overflows.
                    Progress = _maxProgress;
                }

                NotifyPropertyChanged(nameof(MaxProgress));
            }
        }

        /// <summary>
        /// Gets or sets whether the progress bar is indeterminate
        /// </summary>
        public bool IsIndeterminate
        {
            get => _isIndeterminate;
            set
            {
                if (_isIndeterminate == value) return;
                _isIndeterminate = value;
                NotifyPropertyChanged(nameof(IsIndeterminate));
            }
        }

        /// <summary>
        /// Gets or sets whether the operation can be canceled
        /// </summary>
        public bool CanBeCanceled
        {
            get => _canBeCanceled;
            set
            {
                if (_canBeCanceled == value) return;
                _canBeCanceled = value;
                NotifyPropertyChanged(nameof(CanBeCanceled));
            }
        }

        /// <summary>
        /// Gets or sets the DispatcherQueue for UI thread updates
        /// </summary>
        public DispatcherQueue? DispatcherQueue
        {
            get => _dispatcherQueue;
            set => _dispatcherQueue = value;
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            // Property changes raised off the UI thread are marshalled through the
            // DispatcherQueue. With no queue set, handlers run on the caller's thread.
            if (DispatcherQueue?.HasThreadAccess == false)
            {
                // TryEnqueue is fire-and-forget, so handlers run later and only if enqueuing
                // succeeds.
                DispatcherQueue.TryEnqueue(() => {
                    _propertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
                });
            }
            else
            {
                _propertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Updates multiple properties at once
        /// </summary>
        public void Update(string? message = null, bool? isIndeterminate = null,
                          int? progress = null, int? maxProgress = null)
        {
            if (message != null)
                Message = message;

            if (isIndeterminate.HasValue)
                IsIndeterminate = isIndeterminate.Value;

            // Progress is applied before MaxProgress, so in one call the new progress is clamped
            // against the old maximum. Progress 150 with maxProgress 200 still ends at the
            // previous maximum.
            if (progress.HasValue)
                Progress = progress.Value;

            if (maxProgress.HasValue)
                MaxProgress = maxProgress.Value;
        }

        /// <summary>
        /// Resets the notifier to its default state
        /// </summary>
        public void Reset()
        {
            Title = string.Empty;
            Message = string.Empty;
            // Progress is reset before MaxProgress, so it is never clamped against a smaller old
            // maximum during reset.
            Progress = 0;
            MaxProgress = 100;
            IsIndeterminate = false;
            CanBeCanceled = false;
        }

        /// <summary>
        /// Cancels the current operation
        /// </summary>
        public void Cancel()
        {
            // Cancellation requests are ignored unless the operation was marked cancellable.
            if (CanBeCanceled)
            {
                _cancellationRequested?.Invoke(this, EventArgs.Empty);
            }
        }
    }

}
