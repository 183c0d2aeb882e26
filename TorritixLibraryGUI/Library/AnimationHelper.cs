/*
 * Small dispatcher-based UI helpers: a one-shot delayed call and a 200 ms fade to transparency.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Torritix.Library
{
    public static class AnimationHelper
    {
        /// <summary>
        /// Runs the action once, after the delay, on the calling thread's dispatcher.
        /// </summary>
        public static void Delay(TimeSpan delay, Action action)
        {
            DispatcherTimer timer = new DispatcherTimer { Interval = delay };
            timer.Tick += (sender, e) =>
            {
                // Stopping first makes the timer fire once; without it the action would run again
                // every interval.
                timer.Stop();
                action();
            };
            timer.Start();
        }

        public static void FadeOut(UIElement element)
        {
            // With no From value the animation starts at the element's current opacity, and by
            // WPF's default fill behaviour it holds 0 afterwards.
            element.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(0, new Duration(TimeSpan.FromMilliseconds(200))));
        }
    }
}
