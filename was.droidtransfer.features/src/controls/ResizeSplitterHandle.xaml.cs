/*
 * Acts as a drag handle for resizing. On hover it switches to a west-east resize cursor and plays
 * a storyboard, and restores the arrow cursor when the pointer leaves. While dragged, it finds the
 * nearest SplitView above it and changes the pane's open width, clamped to 100 to 500.
 */
using System;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;

namespace was.droidtransfer.features.controls;

public sealed partial class ResizeSplitterHandle : UserControl
{
    public ResizeSplitterHandle()
    {
        InitializeComponent();
    }

    private void ResizeThumb_PointerExited(object sender, PointerRoutedEventArgs e)
    {
        ProtectedCursor = InputSystemCursor.Create(InputSystemCursorShape.Arrow);
        // The storyboard is looked up by key; if it is missing or not a Storyboard, no animation
        // plays.
        var sb = Resources["ResizeThumbNotHoveringAnimation"] as Storyboard;
        if (sb != null) sb.Begin();
    }

    private void ResizeThumb_PointerEntered(object sender, PointerRoutedEventArgs e)
    {
        ProtectedCursor = InputSystemCursor.Create(InputSystemCursorShape.SizeWestEast);
        var sb = Resources["ResizeThumbHoveringAnimation"] as Storyboard;
        if (sb != null) sb.Begin();
    }

    private void ResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
    {
        var thumb = sender as Thumb;
        if (thumb == null) return;

        // Widen the thumb while dragging
        ResizeThumb.Width = 6;

        // Walk up visual tree to find parent SplitView
        DependencyObject current = thumb;
        // Climbs from the thumb through each visual parent. If no SplitView is found, current ends
        // as null and the drag is ignored.
        while (current != null && !(current is SplitView))
            current = VisualTreeHelper.GetParent(current);

        var splitView = current as SplitView;
        if (splitView == null) return;

        double newLength = splitView.OpenPaneLength + e.HorizontalChange;
        // For example, a pane of 480 dragged by +40 gives 520, clamped to 500, and a pane of 120
        // dragged by -50 gives 70, raised to 100.
        newLength = Math.Max(100, Math.Min(500, newLength));
        splitView.OpenPaneLength = newLength;
    }
}
