using System;
using Microsoft.UI.Xaml;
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
}
