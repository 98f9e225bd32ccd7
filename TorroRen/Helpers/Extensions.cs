/*
 * Small extensions that give TimeSpan text formats and shorthand for reading and writing an
 * element's Canvas.Left and Canvas.Right attached properties.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace TorroRen.Helpers
{
    public static class Extensions
    {
        public static string ToFormattedString(this TimeSpan timeSpan)
        {
            // hh is the hours part, not total hours, so days drop out: 1:02:03 gives 01:02:03, 45
            // s gives 00:45, and 25 h gives 01:00:00.
            if (timeSpan.TotalHours >= 1)
                return timeSpan.ToString(@"hh\:mm\:ss");
            else
                return timeSpan.ToString(@"mm\:ss");
        }

        public static string ToHHMMSSString(this TimeSpan timeSpan)
        {
            return timeSpan.ToString(@"hh\:mm\:ss");
        }

        public static double GetLeft(this UIElement element)
        {
            // Canvas.Left defaults to NaN, so an element that was never positioned returns NaN,
            // not 0.
            return (double)element.GetValue(Canvas.LeftProperty);
        }

        public static double GetRight(this UIElement element)
        {
            return (double)element.GetValue(Canvas.RightProperty);
        }

        public static void SetLeft(this UIElement element, double left)
        {
            element.SetValue(Canvas.LeftProperty, left);
        }

        public static void SetRight(this UIElement element, double right)
        {
            element.SetValue(Canvas.RightProperty, right);
        }
    }
}
