/*
 * Turns a frame's width, a header's width and the frame's height into a VisualBrush that is black
 * everywhere except a transparent cell in the top half of the middle column, so a mask built from
 * it leaves a gap behind the header. A new grid of rectangles is built on every conversion, and
 * converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace TordaVex.UserControls
{
    public class CustomBorderGapMaskConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var doubleType = typeof(System.Double);
            // Exactly three non-null boxed doubles are needed, in the order width, header width,
            // height; anything else, such as a boxed int, yields UnsetValue so the binding falls
            // back.
            if (values == null
                || values.Length != 3
                || values[0] == null || values[1] == null || values[2] == null
                || !doubleType.IsAssignableFrom(values[0].GetType()) || !doubleType.IsAssignableFrom(values[1].GetType()) || !doubleType.IsAssignableFrom(values[2].GetType()))
                return DependencyProperty.UnsetValue;

            var actualWidth = (double)values[0];
            var headerWidth = (double)values[1];
            var actualHeight = (double)values[2];

            // The grid is sized explicitly because it is never placed in a layout that would size
            // it.
            Grid maskGrid = new() { Width = actualWidth, Height = actualHeight };

            maskGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // The side columns share the rest of the frame, so a frame 200 wide with headerWidth 100
            // gives columns of 60, 80 and 60. A headerWidth below 20 cuts no gap.
            maskGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(Math.Max(headerWidth - 20, 0)) });
            maskGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // The gap reaches only halfway down: a height of 40 gives a top row of 20 and a bottom
            // row of 20.
            maskGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(actualHeight / 2) });
            maskGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // Left and right span both rows, bottom sits under the gap, and only the top middle
            // cell is transparent; the four cells do not overlap.
            var leftRect = new Rectangle { Fill = Brushes.Black, VerticalAlignment = VerticalAlignment.Stretch, HorizontalAlignment = HorizontalAlignment.Stretch };
            var topRect = new Rectangle { Fill = Brushes.Transparent, VerticalAlignment = VerticalAlignment.Stretch, HorizontalAlignment = HorizontalAlignment.Stretch };
            var rightRect = new Rectangle { Fill = Brushes.Black, VerticalAlignment = VerticalAlignment.Stretch, HorizontalAlignment = HorizontalAlignment.Stretch };
            var bottomRect = new Rectangle { Fill = Brushes.Black, VerticalAlignment = VerticalAlignment.Stretch, HorizontalAlignment = HorizontalAlignment.Stretch };

            maskGrid.Children.Add(leftRect);
            maskGrid.Children.Add(topRect);
            maskGrid.Children.Add(rightRect);
            maskGrid.Children.Add(bottomRect);

            Grid.SetColumn(leftRect, 0);
            Grid.SetColumn(topRect, 1);
            Grid.SetColumn(rightRect, 2);
            Grid.SetColumn(bottomRect, 1);

            Grid.SetRow(bottomRect, 1);

            Grid.SetRowSpan(leftRect, 2);
            Grid.SetRowSpan(rightRect, 2);

            return new VisualBrush(maskGrid);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // No value maps back to the three inputs.
            return [Binding.DoNothing];
        }
    }
}
