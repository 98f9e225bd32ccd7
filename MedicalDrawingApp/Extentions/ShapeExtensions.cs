using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using MedicalDrawingApp.Helpers;

namespace MedicalDrawingApp.Extentions
{
    public static class ShapeExtensions
    {
        public static void DashStrokes(this Shape shape)
        {
            shape.StrokeDashArray = new DoubleCollection { 2, 2 };
        }

        public static bool IsDashed(this Shape shape)
        {
            return shape.StrokeDashArray != null && shape.StrokeDashArray.Count > 0;
        }

        /// <summary>
        /// The colour of a solid stroke; transparent when there is none.
        /// </summary>
        public static Color GetStrokeColor(this Shape shape)
        {
            return (shape.Stroke as SolidColorBrush)?.Color ?? Colors.Transparent;
        }

        public static Color GetFillColor(this Shape shape)
        {
            return (shape.Fill as SolidColorBrush)?.Color ?? Colors.Transparent;
        }

        public static double GetLength(this Line line)
        {
            return Math.Sqrt(Math.Pow(line.X2 - line.X1, 2) + Math.Pow(line.Y2 - line.Y1, 2));
        }

        /// <summary>
        /// The area the points enclose (shoelace formula); 0 for points on one line.
        /// </summary>
        public static double GetArea(this Polyline polyline)
        {
            var points = polyline.Points;
            double sum = 0;
            for (int i = 0; i < points.Count; i++)
            {
                var next = points[(i + 1) % points.Count];
                sum += points[i].X * next.Y - next.X * points[i].Y;
            }
            return Math.Abs(sum) / 2;
        }

        /// <summary>
        /// Whether a point of the canvas falls on the shape, worked out from its geometry, since
        /// arrows and stars are not hit-test visible: within the stroke of a line, inside the
        /// outline of a polyline, inside the bounds of any other shape.
        /// </summary>
        public static bool PointWithin(this Shape shape, Point point)
        {
            var left = InkCanvas.GetLeft(shape);
            var top = InkCanvas.GetTop(shape);
            var p = new Point(point.X - (double.IsNaN(left) ? 0 : left), point.Y - (double.IsNaN(top) ? 0 : top));

            if (shape is Line line)
            {
                var start = new Point(line.X1, line.Y1);
                var segment = new Point(line.X2, line.Y2) - start;
                var t = segment.LengthSquared == 0 ? 0 : Math.Max(0, Math.Min(1, Vector.Multiply(p - start, segment) / segment.LengthSquared));
                return (p - (start + t * segment)).Length <= Math.Max(line.StrokeThickness / 2, 3);
            }
            if (shape is Polyline polyline)
                return PolylineMathHelper.IsInside(polyline.Points.ToArray(), polyline.Points.Count, p);

            return p.X >= 0 && p.Y >= 0 && p.X <= shape.ActualWidth && p.Y <= shape.ActualHeight;
        }

        /// <summary>
        /// Sizes a shape being drawn from the first click to the moving point. A line keeps its
        /// start at X1 = Y1 = 0, on the click point; other shapes take the box of the two points,
        /// with width over height held at aspectRatio while Shift is down.
        /// </summary>
        public static void DragResize(this Shape shape, Point start, Point current, double aspectRatio)
        {
            if (shape is Line line)
            {
                line.X1 = 0;
                line.Y1 = 0;
                line.X2 = PointMathHelper.DeltaX(start, current);
                line.Y2 = PointMathHelper.DeltaY(start, current);
                return;
            }

            var width = Math.Abs(PointMathHelper.DeltaX(start, current));
            var height = Math.Abs(PointMathHelper.DeltaY(start, current));
            if (Keyboard.Modifiers == ModifierKeys.Shift && aspectRatio > 0)
            {
                if (width / aspectRatio > height)
                    height = width / aspectRatio;
                else
                    width = height * aspectRatio;
                current = new Point(start.X + Math.Sign(current.X - start.X) * width, start.Y + Math.Sign(current.Y - start.Y) * height);
            }
            InkCanvas.SetLeft(shape, PointMathHelper.FirstLeft(start, current).X);
            InkCanvas.SetTop(shape, PointMathHelper.FirstTop(start, current).Y);
            shape.Width = width;
            shape.Height = height;
        }

        /// <summary>
        /// Turns or flips the image a shape is filled with; a quarter turn also swaps the shape's
        /// width and height.
        /// </summary>
        public static void RotateImageBackground(this Shape shape, System.Drawing.RotateFlipType rotateFlipType)
        {
            if (!(shape.Fill is ImageBrush brush) || !(brush.ImageSource is BitmapSource source))
                return;

            int angle = (int)rotateFlipType % 4 * 90;
            var transform = new TransformGroup();
            if ((int)rotateFlipType >= 4)
                transform.Children.Add(new ScaleTransform(-1, 1));
            transform.Children.Add(new RotateTransform(angle));
            shape.Fill = new ImageBrush(new TransformedBitmap(source, transform)) { Stretch = brush.Stretch };

            if (angle % 180 == 90)
            {
                var width = shape.Width;
                shape.Width = shape.Height;
                shape.Height = width;
            }
        }

        /// <summary>
        /// Saves what the canvas shows, its background included, as a PNG of the given pixel
        /// size.
        /// </summary>
        public static void ExportToPng(this InkCanvas canvas, string path, int width, int height, double dpiX, double dpiY)
        {
            var visual = new DrawingVisual();
            using (var context = visual.RenderOpen())
            {
                var brush = new VisualBrush(canvas)
                {
                    Viewbox = new Rect(0, 0, canvas.ActualWidth, canvas.ActualHeight),
                    ViewboxUnits = BrushMappingMode.Absolute
                };
                context.DrawRectangle(brush, null, new Rect(0, 0, width * 96 / dpiX, height * 96 / dpiY));
            }
            var bitmap = new RenderTargetBitmap(width, height, dpiX, dpiY, PixelFormats.Pbgra32);
            bitmap.Render(visual);

            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var file = File.Create(path))
                encoder.Save(file);
        }

        /// <summary>
        /// The shapes drawn on the canvas, in drawing order.
        /// </summary>
        public static List<Shape> GetDrawingShapes(this InkCanvas canvas)
        {
            return canvas.Children.OfType<Shape>().ToList();
        }
    }
}
