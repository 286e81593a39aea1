using System;
using System.ComponentModel;

using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;

using was.android.connect.common;
using was.android.connect.common.clipboard;
using was.droidtransfer.features.clipboard.controls;

using Color = Windows.UI.Color;

namespace was.droidtransfer.features.clipboard.controls
{
    /// <summary>
    /// A list view item that presents a single clipboard data entry.
    /// </summary>
    public sealed partial class ClipboardDataListViewItem : UserControl, INotifyPropertyChanged
    {
        private PropertyChangedEventHandler _propertyChanged;
        private EventHandler<ClipboardData> _copyRequested;
        private EventHandler<ClipboardData> _sendToWindowsRequested;
        private EventHandler<ClipboardData> _sendToDeviceRequested;
        private EventHandler _refreshRequested;
        private UIElement _content;
        private bool _isSelected;
        private bool _isPointerEntered;

        /// <inheritdocs/>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add => _propertyChanged += value;
            remove => _propertyChanged -= value;
        }

        /// <summary>
        /// Occurs when copying of the clipboard data is requested.
        /// </summary>
        public event EventHandler<ClipboardData> CopyRequested
        {
            add => _copyRequested += value;
            remove => _copyRequested -= value;
        }

        /// <summary>
        /// Occurs when sending the clipboard data to Windows is requested.
        /// </summary>
        public event EventHandler<ClipboardData> SendToWindowsRequested
        {
            add => _sendToWindowsRequested += value;
            remove => _sendToWindowsRequested -= value;
        }

        /// <summary>
        /// Occurs when sending the clipboard data to the device is requested.
        /// </summary>
        public event EventHandler<ClipboardData> SendToDeviceRequested
        {
            add => _sendToDeviceRequested += value;
            remove => _sendToDeviceRequested -= value;
        }

        /// <summary>
        /// Occurs when refreshing the clipboard data is requested.
        /// </summary>
        public event EventHandler RefreshRequested
        {
            add => _refreshRequested += value;
            remove => _refreshRequested -= value;
        }

        /// <summary>
        /// Gets the user interface content of the control.
        /// </summary>
        public UIElement Content
        {
            get => _content;
            set
            {
                if (_content == value)
                {
                    return;
                }

                _content = value;
                mContentPresenter.Content = _content;

                _propertyChanged?.Invoke(this, new PropertyChangedEventArgs("Content"));
            }
        }


        /// <summary>
        /// Gets or sets a value indicating whether the list view item is selected.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                {
                    return;
                }

                _isSelected = value;
                UpdateBoundValues();

                _propertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSelected"));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the mouse pointer is over the list view item.
        /// </summary>
        public bool IsPointerEntered
        {
            get => _isPointerEntered;
            set
            {
                if (_isPointerEntered == value)
                {
                    return;
                }

                _isPointerEntered = value;
                UpdateBoundValues();

                _propertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsPointerEntered"));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ClipboardDataListViewItem"/> class.
        /// </summary>
        public ClipboardDataListViewItem() => InitializeComponent();

        /// <summary>
        /// Shows the item's state: the selection marker and the backgrounds.
        /// </summary>
        private void UpdateBoundValues()
        {
            mSelectionMarker.Visibility = _isSelected ? Visibility.Visible : Visibility.Collapsed;
            UpdateBackgrounds();
        }

        private void UpdateBackgrounds()
        {
            Brush backgroundBrush = _isSelected && _isPointerEntered ? Resources["DataListViewItemBackgroundPointerOverSelected"] as Brush
                   : _isSelected || _isPointerEntered ? Resources["DataListViewItemBackgroundPointerOver"] as Brush
                   : new SolidColorBrush(Colors.Transparent);

            Brush foregroundBrush = _isSelected || _isPointerEntered ? new SolidColorBrush((Color)Resources["DataListViewItemSecondaryForegroundPointerOverSelected"])
                                  : Resources["DataListViewItemSecondaryForeground"] as Brush;

            mRootBorder.Background = backgroundBrush;
            mHash.Foreground = foregroundBrush;

            mSize.Foreground = foregroundBrush;
        }

        private void OnPointerEntered(object sender, PointerRoutedEventArgs e)
        {
            IsPointerEntered = true;
        }

        private void OnPointerExited(object sender, PointerRoutedEventArgs e)
        {
            IsPointerEntered = false;
        }

        private void Copy_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is ClipboardData data)
            {
                _copyRequested?.Invoke(this, data);
            }
        }

        private void SendToWindows_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is ClipboardData data)
            {
                _sendToWindowsRequested?.Invoke(this, data);
            }
        }

        private void SendToDevice_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is ClipboardData data)
            {
                _sendToDeviceRequested?.Invoke(this, data);
            }
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            _refreshRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}
