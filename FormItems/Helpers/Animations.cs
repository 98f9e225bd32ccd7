/*
 * Extension methods that flash a control's border by animating its brush colour to a given colour
 * and back, a set number of times.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace FormItems.Helpers
{
    public static class Animations
    {
        /// <summary>
        /// The animation has only a To value, so it starts from the current brush colour, and
        /// AutoReverse brings it back. Each repeat lasts twice the given seconds, so the defaults
        /// give 5 × 0.4 = 2 seconds in total. The property path needs BorderBrush to be a
        /// SolidColorBrush.
        /// </summary>
        public static void FlashBorder(this Border border, Color flashColor, double seconds = 0.2, int repeats = 5)
        {
            var flashForeAnim = new ColorAnimation(flashColor, new Duration(TimeSpan.FromSeconds(seconds)));
            flashForeAnim.RepeatBehavior = new RepeatBehavior(repeats);
            flashForeAnim.AutoReverse = true;
            var storyboard = new Storyboard();
            storyboard.Children.Add(flashForeAnim);
            Storyboard.SetTarget(flashForeAnim, border);
            Storyboard.SetTargetProperty(flashForeAnim, new PropertyPath("(Border.BorderBrush).(SolidColorBrush.Color)"));
            storyboard.Begin();
        }

        /// <summary>
        /// Same animation as the Border overload, aimed at the ComboBox's BorderBrush, which must
        /// also be a SolidColorBrush.
        /// </summary>
        public static void FlashBorder(this ComboBox comboBox, Color flashColor, double seconds = 0.2, int repeats = 5)
        {
            var flashForeAnim = new ColorAnimation(flashColor, new Duration(TimeSpan.FromSeconds(seconds)));
            flashForeAnim.RepeatBehavior = new RepeatBehavior(repeats);
            flashForeAnim.AutoReverse = true;
            var storyboard = new Storyboard();
            storyboard.Children.Add(flashForeAnim);
            Storyboard.SetTarget(flashForeAnim, comboBox);
            Storyboard.SetTargetProperty(flashForeAnim, new PropertyPath("(ComboBox.BorderBrush).(SolidColorBrush.Color)"));
            storyboard.Begin();
        }
    }
}
