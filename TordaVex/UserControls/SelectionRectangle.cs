using TordaVex.Models;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace TordaVex.UserControls
{
    /// <summary>
    /// The rubber band drawn on a canvas from the click point while the mouse moves. On release it
    /// removes itself and reports the area it covered.
    /// </summary>
    public class SelectionRectangle
    {
        private readonly Point startPoint;
        private readonly Canvas canvas;
        private readonly Rectangle band = new Rectangle
        {
            Stroke = Brushes.DodgerBlue,
            StrokeThickness = 1,
            StrokeDashArray = new DoubleCollection { 4, 2 },
            Fill = new SolidColorBrush(Color.FromArgb(0x30, 0x1E, 0x90, 0xFF)),
            IsHitTestVisible = false
        };

        /// <summary>
        /// The area with a positive width and height, whichever way the mouse was dragged.
        /// </summary>
        public event EventHandler<ItemAreaInfo> Released;

        public SelectionRectangle(Point startPoint, Canvas canvas)
        {
            this.startPoint = startPoint;
            this.canvas = canvas;
            Show(GetArea(startPoint));
            canvas.Children.Add(band);
            canvas.MouseMove += Canvas_MouseMove;
            canvas.MouseLeftButtonUp += Canvas_MouseLeftButtonUp;
            // Captured, so the release is seen even outside the canvas.
            canvas.CaptureMouse();
        }

        private ItemAreaInfo GetArea(Point point) => new ItemAreaInfo
        {
            X = Math.Min(startPoint.X, point.X),
            Y = Math.Min(startPoint.Y, point.Y),
            Width = Math.Abs(point.X - startPoint.X),
            Height = Math.Abs(point.Y - startPoint.Y)
        };

        private void Show(ItemAreaInfo area)
        {
            Canvas.SetLeft(band, area.X);
            Canvas.SetTop(band, area.Y);
            band.Width = area.Width;
            band.Height = area.Height;
        }

        private void Canvas_MouseMove(object sender, MouseEventArgs e)
        {
            Show(GetArea(e.GetPosition(canvas)));
        }

        private void Canvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            canvas.MouseMove -= Canvas_MouseMove;
            canvas.MouseLeftButtonUp -= Canvas_MouseLeftButtonUp;
            canvas.ReleaseMouseCapture();
            canvas.Children.Remove(band);
            Released?.Invoke(this, GetArea(e.GetPosition(canvas)));
        }
    }
}
