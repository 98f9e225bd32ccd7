/*
 * Draws stars as Rectangles whose fill is a VisualBrush of a Path made from the StarGeometry
 * application resource, stretched to the rectangle. The path holds the stroke thickness divided by
 * StrokeThicknessMultiplier, and the static readers multiply it back, so the serializer can
 * recover thickness and colour from the fill alone. While dragging, the previous star is removed
 * and a new one is added on each move.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using TordaVex.Helpers;

namespace MedicalDrawingApp.Helpers
{
    public class StarDrawer : ShapeDrawerBase
    {
        private const int StrokeThicknessMultiplier = 15;

        public StarDrawer(InkCanvas canvas, Cursor onDrawingCursor, bool isHighlighter)
            : base(canvas, onDrawingCursor, isHighlighter)
        {
        }

        /// <summary>
        /// InitializeShape's star is never added here, so only stars built by this method go onto
        /// the canvas.
        /// </summary>
        protected override void DragResizeShape(Point firstClickPoint, Point movingPoint)
        {
            if (ShapeBeingDrawn != null)
            {
                _canvas.Children.Remove(ShapeBeingDrawn);
            }
            ShapeBeingDrawn = DrawStarBetween(firstClickPoint, movingPoint);
            _canvas.Children.Add((UIElement)ShapeBeingDrawn);
        }

        protected override void InitializeShape(Point clickPoint)
        {
            ShapeBeingDrawn = DrawStarBetween(clickPoint, clickPoint);
        }

        private Shape DrawStarBetween(Point p1, Point p2)
        {
            return DrawStar(p1, p2, StrokeThickness, StrokeColor);
        }

        public Shape DrawStar(Point p1, Point p2, double strokeThickness, Color color)
        {
            // Rect(p1, p2) normalises the corners, so dragging up and left from (50,40) to (10,10)
            // gives X 10, Y 10, width 40 and height 30.
            var rect = new Rect(p1, p2);
            return DrawStar(rect, strokeThickness, color, IsHighlighter);
        }

        public static Shape DrawStar(double x, double y, double width, double height, double strokeThickness, Color color, bool isHighlighter)
        {
            var rect = new Rect(x, y, width, height);
            return DrawStar(rect, strokeThickness, color, isHighlighter);
        }

        private static Shape DrawStar(Rect rect, double strokeThickness, Color color, bool isHighlighter)
        {
            // The path's thickness is scaled down, so a pen size of 30 is stored as 2. Highlighter
            // stars get opacity 0.5 on the stroke brush.
            var template = new Path()
            {
                Data = (Geometry)Application.Current.Resources["StarGeometry"],
                Fill = Brushes.Transparent,
                StrokeThickness = strokeThickness / StrokeThicknessMultiplier,
                Stroke = new SolidColorBrush(color)
                {
                    Opacity = isHighlighter ? 0.5 : 1.0
                }
            };

            // The rectangle itself has no visible stroke and is disabled and excluded from hit
            // testing, so only its star-shaped fill shows.
            var rectangle = new Rectangle()
            {
                StrokeThickness = 0,
                Stroke = Brushes.Transparent,
                Width = rect.Width,
                Height = rect.Height,
                IsHitTestVisible = false,
                IsEnabled = false,
                Fill = new VisualBrush(template) { Stretch = Stretch.Fill },
            };

            InkCanvas.SetLeft(rectangle, rect.X);
            InkCanvas.SetTop(rectangle, rect.Y);
            return rectangle;
        }

        /// <summary>
        /// Any shape whose fill is a VisualBrush over a Path counts as a star; the serializer
        /// relies on this check to tell stars from rectangles.
        /// </summary>
        public static bool IsStar(Shape shape)
        {
            var fill = shape.Fill as VisualBrush;
            return fill != null && fill.Visual is Path;
        }

        /// <summary>
        /// Reverses the scaling done in DrawStar, so a path thickness of 2 reads back as 30. A
        /// shape that is not a star throws.
        /// </summary>
        public static double GetStarStrokeThickness(Shape star)
        {
            var fill = star.Fill as VisualBrush;
            if (fill != null && fill.Visual is Path path)
            {
                return path.StrokeThickness * StrokeThicknessMultiplier;
            }
            else
            {
                throw new InvalidOperationException("Shape is not a star");
            }
        }

        public static Color GetStarColor(Shape star)
        {
            var fill = star.Fill as VisualBrush;
            if (fill != null && fill.Visual is Path path)
            {
                // The cast expects the SolidColorBrush that DrawStar puts on the path. The brush's
                // highlighter opacity is not part of the returned colour.
                return ((SolidColorBrush)path.Stroke).Color;
            }
            else
            {
                throw new InvalidOperationException("Shape is not a star");
            }
        }
    }
}
