/*
 * A messaging app bar that shows or hides its export, attachment, print and date-filter buttons
 * based on a view mode and an export-availability flag. It re-raises each button click as its own
 * public event, with the control as sender. Setting ViewMode reapplies the whole layout through
 * UpdateAppBarButtons. Setting IsExportAvailable runs UpdateAvailability, which also sets
 * IsEnabled, and is marshalled onto the UI thread when needed. Each routine reads the other's
 * backing state, so the buttons match both values whichever is set last.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.ComponentModel;
using Microsoft.UI.Dispatching;

namespace was.droidtransfer.features.messaging.ux;

public sealed partial class MessagingAppBarControl : UserControl, INotifyPropertyChanged {

    /// <summary>
    /// Raised when the copy-progress element reports a cancel tap, carrying that element's
    /// EventArgs.
    /// </summary>
    public event EventHandler CancelOperation;
    /// <summary>
    /// These routed events are raised by the matching click handlers at the end of the class,
    /// passing the original RoutedEventArgs and this control as sender.
    /// </summary>
    public event RoutedEventHandler SavePdf;
    public event RoutedEventHandler SaveHtml;
    public event RoutedEventHandler SaveStandardCsv;
    public event RoutedEventHandler SaveForensicCsv;
    public event RoutedEventHandler SavePlainText;
    public event RoutedEventHandler SaveAttachments;
    public event RoutedEventHandler ViewAttachments;
    public event RoutedEventHandler Print;
    public event RoutedEventHandler FilterDates;

    public event PropertyChangedEventHandler PropertyChanged;



    /// <summary>
    /// Returns the copyProgressController element, so callers can reach the progress display
    /// embedded in this bar.
    /// </summary>
    public CopyProgressAppBarUserController CopyProgressControl {
        get {
            return this.copyProgressController;
        }
    }

    private MessagingAppBarControlViewMode _viewMode;
    public MessagingAppBarControlViewMode ViewMode {
        get {
            return this._viewMode;
        }
        set {
            // Equal values return early, so neither the button layout nor PropertyChanged is
            // touched.
            if (this._viewMode == value) {
                return;
            }

            _viewMode = value;
            // The buttons are updated before PropertyChanged fires, so listeners already see the
            // matching layout.
            this.UpdateAppBarButtons(value);

            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.ViewMode)));
        }
    }

    private bool _isExportAvailable = true;
    public bool IsExportAvailable {
        get {
            return this._isExportAvailable;
        }
        set {

            // Repeated equal values are ignored, so no work is queued and no notification is
            // raised.
            if (this._isExportAvailable == value) {
                return;
            }

            // The field is stored at once on the calling thread, so an UpdateAppBarButtons call
            // made before queued work runs already sees the new value.
            this._isExportAvailable = value;
            // Button properties may only be changed on the control's dispatcher thread, and this
            // setter may be called from another thread.
            if (this.DispatcherQueue.HasThreadAccess) {
                UpdateAvailability(value);
                this.PropertyChanged?.Invoke(this, new(nameof(this.IsExportAvailable)));
            }
            else {

                // The bool returned by TryEnqueue is discarded; if the enqueue is refused, the
                // field holds the new value but the buttons keep their old state and no
                // notification is raised.
                _ = this.DispatcherQueue.TryEnqueue(() => {
                    // Each queued lambda applies its own captured value, so two quick sets run in
                    // order and the last one wins.
                    UpdateAvailability(value);
                    this.PropertyChanged?.Invoke(this, new(nameof(this.IsExportAvailable)));
                });
            }
        }
    }

    public MessagingAppBarControl() {
        this.InitializeComponent();
        // The field is assigned directly, which skips the setter's equality check and
        // PropertyChanged; the next line then applies the Conversation layout explicitly.
        _viewMode = MessagingAppBarControlViewMode.Conversation;
        this.UpdateAppBarButtons(MessagingAppBarControlViewMode.Conversation);
    }

    /// <summary>
    /// Only Visibility is changed here; IsEnabled is set only by UpdateAvailability.
    /// </summary>
    private void UpdateAppBarButtons(MessagingAppBarControlViewMode newMode) {
        switch (newMode) {
            case MessagingAppBarControlViewMode.Conversation:
                // Example: with exports available, all four export buttons show; with them
                // unavailable, only Print and the date filter stay visible.
                this.SaveAsPdfAppBarButton.Visibility = (_isExportAvailable ? Visibility.Visible : Visibility.Collapsed);
                this.SaveAsHtmlAppBarButton.Visibility = (_isExportAvailable ? Visibility.Visible : Visibility.Collapsed); 
                this.SaveAsCsvAppBarButton.Visibility = (_isExportAvailable ? Visibility.Visible : Visibility.Collapsed); 
                this.SaveAsPlainTextAppBarButton.Visibility = (_isExportAvailable ? Visibility.Visible : Visibility.Collapsed);
                this.SaveAttachmentsAppBarButton.Visibility = Visibility.Collapsed; 
                this.ViewAttachmentsAppBarButton.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
                this.PrintAppBarButton.Visibility = Visibility.Visible;
                this.FilterDatesSeparator.Visibility = Visibility.Visible; 
                this.FilterDatesAppBarButton.Visibility = Visibility.Visible;
                break;
            case MessagingAppBarControlViewMode.VisualAttachments:
                this.SaveAsPdfAppBarButton.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
                this.SaveAsHtmlAppBarButton.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
                this.SaveAsCsvAppBarButton.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
                this.SaveAsPlainTextAppBarButton.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
                // In the visual-attachments view, the save-attachments button follows the
                // availability flag, while the view-attachments button is always shown.
                this.SaveAttachmentsAppBarButton.Visibility = (_isExportAvailable ? Visibility.Visible : Visibility.Collapsed); 
                this.ViewAttachmentsAppBarButton.Visibility = Microsoft.UI.Xaml.Visibility.Visible; 
                this.PrintAppBarButton.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
                this.FilterDatesSeparator.Visibility = Microsoft.UI.Xaml.Visibility.Visible; 
                this.FilterDatesAppBarButton.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
                break;
            // The attachment preview hides everything except save attachments, which follows the
            // availability flag.
            case MessagingAppBarControlViewMode.AttachmentPreview:
                this.SaveAsPdfAppBarButton.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
                this.SaveAsHtmlAppBarButton.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
                this.SaveAsCsvAppBarButton.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
                this.SaveAsPlainTextAppBarButton.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
                this.SaveAttachmentsAppBarButton.Visibility = (this._isExportAvailable ? Visibility.Visible : Visibility.Collapsed); 
                this.ViewAttachmentsAppBarButton.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed; 
                this.PrintAppBarButton.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed; 
                this.FilterDatesSeparator.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
                this.FilterDatesAppBarButton.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed; break;
            // Any other enum value falls back to the Conversation layout by recursing, though
            // _viewMode keeps the unrecognised value.
            default:
                this.UpdateAppBarButtons(MessagingAppBarControlViewMode.Conversation);
                break;
        }
    }

    /// <summary>
    /// Applies the same visibility rules as UpdateAppBarButtons to the five export-related buttons
    /// and also sets their IsEnabled. Example: in AttachmentPreview with value true, the four
    /// export buttons collapse, while save attachments becomes visible and enabled.
    /// </summary>
    private void UpdateAvailability(bool value) {
        this.SaveAsPdfAppBarButton.IsEnabled = value;
        this.SaveAsPdfAppBarButton.Visibility = ((this.ViewMode == MessagingAppBarControlViewMode.Conversation) && value)
            ? Microsoft.UI.Xaml.Visibility.Visible
            : Microsoft.UI.Xaml.Visibility.Collapsed;
        this.SaveAsHtmlAppBarButton.IsEnabled = value;
        this.SaveAsHtmlAppBarButton.Visibility = ((this.ViewMode == MessagingAppBarControlViewMode.Conversation) && value)
            ? Microsoft.UI.Xaml.Visibility.Visible
            : Microsoft.UI.Xaml.Visibility.Collapsed;
        this.SaveAsCsvAppBarButton.IsEnabled = value;
        this.SaveAsCsvAppBarButton.Visibility = ((this.ViewMode == MessagingAppBarControlViewMode.Conversation) && value)
            ? Microsoft.UI.Xaml.Visibility.Visible
            : Microsoft.UI.Xaml.Visibility.Collapsed;
        this.SaveAsPlainTextAppBarButton.IsEnabled = value;
        this.SaveAsPlainTextAppBarButton.Visibility = ((this.ViewMode == MessagingAppBarControlViewMode.Conversation) && value)
            ? Microsoft.UI.Xaml.Visibility.Visible
            : Microsoft.UI.Xaml.Visibility.Collapsed;
        this.SaveAttachmentsAppBarButton.IsEnabled = value;
        // Any mode other than Conversation counts here, which covers both attachment views.
        this.SaveAttachmentsAppBarButton.Visibility = ((this.ViewMode != MessagingAppBarControlViewMode.Conversation) && value)
            ? Microsoft.UI.Xaml.Visibility.Visible
            : Microsoft.UI.Xaml.Visibility.Collapsed;
    }

    /// <summary>
    /// Forwards the cancel tap with this control as sender, not the inner progress element.
    /// </summary>
    private void CopyProgressControl_OnCancelTapped(object sender, EventArgs e) {
        this.CancelOperation?.Invoke(this, e);
    }

    private void SaveAsPdfButton_Click(object sender, RoutedEventArgs e) {
        this.SavePdf?.Invoke(this, e);
    }

    private void SaveAsHtmlButton_Click(object sender, RoutedEventArgs e) {
        this.SaveHtml?.Invoke(this, e);
    }

    private void SaveAsStandardCsvButton_Click(object sender, RoutedEventArgs e) {
        this.SaveStandardCsv?.Invoke(this, e);
    }

    private void SaveAsForensicCsvButton_Click(object sender, RoutedEventArgs e) {
        this.SaveForensicCsv?.Invoke(this, e);
    }

    private void SaveAsPlainTextFlyoutItem_Click(object sender, RoutedEventArgs e) {
        this.SavePlainText?.Invoke(this, e);
    }

    private void SaveAppBarButton_Click(object sender, RoutedEventArgs e) {
        this.SaveAttachments?.Invoke(this, e);
    }

    private void ViewAttachmentsAppBarButton_Click(object sender, RoutedEventArgs e) {
        this.ViewAttachments?.Invoke(this, e);
    }

    /// <summary>
    /// Despite its generic name, this handler raises Print.
    /// </summary>
    private void AppBarButton_Click(object sender, RoutedEventArgs e) {
        this.Print?.Invoke(this, e);
    }
    /// <summary>
    /// Lets the host open its date filtering; this button is hidden only in the attachment preview.
    /// </summary>
    private void FilterDatesAppBarButton_Click(object sender, RoutedEventArgs e) {
        this.FilterDates?.Invoke(this, e);
    }
}
