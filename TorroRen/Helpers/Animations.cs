/*
 * Extension methods that build and start a one-off Storyboard on an element, either fading Opacity
 * to 0 or 1 or flashing a border colour back and forth. Each call makes its own Storyboard. No
 * From value is set, so each animation starts from the property's current value, and a new fade
 * picks up from wherever the last one left off.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace TorroRen.Helpers
{
    public static class Animations
    {
        public static void FadeOut(this UIElement element, double seconds = 0.1, Action callback = null)
        {
            DoubleAnimation opacityAnimation = new DoubleAnimation
            {
                To = 0,
                Duration = TimeSpan.FromSeconds(seconds)
            };

            Storyboard storyboard = new Storyboard();
            storyboard.Children.Add(opacityAnimation);
            Storyboard.SetTarget(opacityAnimation, element);
            Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath(UIElement.OpacityProperty));

            // The callback runs once the fade ends; with the default fill behaviour the storyboard
            // keeps holding Opacity at 0 afterwards, so setting Opacity directly will not show the
            // element again.
            if (callback != null)
                storyboard.Completed += (s, e) => callback.Invoke();

            storyboard.Begin();
        }

        public static void FadeIn(this UIElement element, double seconds = 0.1, Action callback = null)
        {
            DoubleAnimation opacityAnimation = new DoubleAnimation
            {
                To = 1,
                Duration = TimeSpan.FromSeconds(seconds)
            };

            Storyboard storyboard = new Storyboard();
            storyboard.Children.Add(opacityAnimation);
            Storyboard.SetTarget(opacityAnimation, element);
            Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath(UIElement.OpacityProperty));

            if (callback != null)
                storyboard.Completed += (s, e) => callback.Invoke();

            storyboard.Begin();
        }

        public static void FlashBorder(this Border border, Color flashColor, double seconds = 0.2, int repeats = 5)
        {
            // AutoReverse makes each repeat go to flashColor and back, so the defaults run 5 × 2 ×
            // 0.2 s = 2 s, after which the brush shows its base colour again.
            ColorAnimation animation = new ColorAnimation(flashColor, new Duration(TimeSpan.FromSeconds(seconds)))
            {
                RepeatBehavior = new RepeatBehavior(repeats),
                AutoReverse = true
            };

            Storyboard storyboard = new Storyboard();
            storyboard.Children.Add(animation);
            Storyboard.SetTarget(animation, border);
            // The path only resolves when BorderBrush holds a SolidColorBrush; with another brush
            // type, Begin fails.
            Storyboard.SetTargetProperty(animation, new PropertyPath("(Border.BorderBrush).(SolidColorBrush.Color)"));
            storyboard.Begin();
        }

        public static void FlashBorder(this ComboBox comboBox, Color flashColor, double seconds = 0.2, int repeats = 5)
        {
            ColorAnimation animation = new ColorAnimation(flashColor, new Duration(TimeSpan.FromSeconds(seconds)))
            {
                RepeatBehavior = new RepeatBehavior(repeats),
                AutoReverse = true
            };

            Storyboard storyboard = new Storyboard();
            storyboard.Children.Add(animation);
            Storyboard.SetTarget(animation, comboBox);
            // This is the same animation as the Border overload, pointed at the ComboBox's own
            // BorderBrush.
            Storyboard.SetTargetProperty(animation, new PropertyPath("(ComboBox.BorderBrush).(SolidColorBrush.Color)"));
            storyboard.Begin();
        }
    }
}
