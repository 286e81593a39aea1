using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;

namespace was.droidtransfer.features.messaging.ux;


internal static class LoadingAnimations
{
    /// <summary>
    /// Returns a storyboard that is not started; the caller must call Begin on it.
    /// </summary>
    public static Storyboard CreatePulseAnimation(FrameworkElement e)
    {
        // Animate the Opacity property of the element to create a blinking effect
        Storyboard storyboard = new();

        // Opacity moves from 0.1 to 0 in 0.8 s and back, a 1.6 s cycle that repeats until stopped.
        DoubleAnimation blinkAnimation = new()
        {
            From = 0.1,
            To = 0.0,
            Duration = new Duration(TimeSpan.FromSeconds(0.8)),
            AutoReverse = true,
            RepeatBehavior = RepeatBehavior.Forever
        };
        storyboard.Children.Add(blinkAnimation);

        // Target the Opacity property of the element
        Storyboard.SetTarget(blinkAnimation, e);
        // The property is given by name, so it must match a dependency property on the target.
        Storyboard.SetTargetProperty(blinkAnimation, "Opacity");

        return storyboard;
    }

    /// <summary>
    /// Returns a storyboard (not started) that slides the element up into place while it fades
    /// in; the element gets a translate transform for it.
    /// </summary>
    public static Storyboard CreateSlideFromBottomAnimation(FrameworkElement e)
    {
        e.RenderTransform = new TranslateTransform();
        Storyboard storyboard = new();

        DoubleAnimation slideAnimation = new()
        {
            From = 20,
            To = 0,
            Duration = new Duration(TimeSpan.FromSeconds(0.2))
        };
        storyboard.Children.Add(slideAnimation);
        Storyboard.SetTarget(slideAnimation, e);
        Storyboard.SetTargetProperty(slideAnimation, "(UIElement.RenderTransform).(TranslateTransform.Y)");

        DoubleAnimation fadeAnimation = new()
        {
            From = 0.0,
            To = 1.0,
            Duration = new Duration(TimeSpan.FromSeconds(0.2))
        };
        storyboard.Children.Add(fadeAnimation);
        Storyboard.SetTarget(fadeAnimation, e);
        Storyboard.SetTargetProperty(fadeAnimation, "Opacity");

        return storyboard;
    }

    /// <summary>
    /// Returns a storyboard (not started) that sweeps the progress line across its width and
    /// repeats until stopped; the element gets a translate transform for it.
    /// </summary>
    public static Storyboard CreateAnimateProgressLine(FrameworkElement e)
    {
        e.RenderTransform = new TranslateTransform();
        Storyboard storyboard = new();

        DoubleAnimation sweepAnimation = new()
        {
            From = -e.ActualWidth,
            To = e.ActualWidth,
            Duration = new Duration(TimeSpan.FromSeconds(1.2)),
            RepeatBehavior = RepeatBehavior.Forever
        };
        storyboard.Children.Add(sweepAnimation);
        Storyboard.SetTarget(sweepAnimation, e);
        Storyboard.SetTargetProperty(sweepAnimation, "(UIElement.RenderTransform).(TranslateTransform.X)");

        return storyboard;
    }
}
