/*
 * Draws any WPF Shape type that has a parameterless constructor, on top of ShapeDrawerBase. The
 * stroke starts as black with thickness 4 and may be dashed.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using MedicalDrawingApp.Extentions;

namespace MedicalDrawingApp.Helpers
{
    public class ShapeDrawer<T> : ShapeDrawerBase where T : Shape, new()
    {
        public ShapeDrawer(InkCanvas canvas, Cursor onDrawingCursor, bool isHighlighter)
            : base(canvas, onDrawingCursor, isHighlighter)
        {
            StrokeThickness = 4;
            StrokeColor = Colors.Black;
        }

        protected override void InitializeShape(Point clickPoint)
        {
            // Highlighter mode changes only the brush opacity, setting it to the app-wide
            // highlighter value. Colour and thickness are read from the drawer's current settings
            // each time a shape starts.
            var brush = new SolidColorBrush(StrokeColor)
            {
                Opacity = IsHighlighter ? AppParameters.HighlighterOpacity : 1.0
            };


            var shape = new T()
            {
                Stroke = brush,
                StrokeThickness = StrokeThickness,
            };

            ShapeBeingDrawn = shape;

            // Dashed is read once per shape here, so changing it affects only shapes started
            // afterwards.
            if (Dashed)
            {
                ShapeBeingDrawn.DashStrokes();
            }
        }

        protected override void DragResizeShape(Point firstClickPoint, Point movingPoint)
        {
            ShapeBeingDrawn.DragResize(firstClickPoint, movingPoint, 1);
        }

    }
}
