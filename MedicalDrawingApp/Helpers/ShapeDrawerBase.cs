/*
 * Runs the mouse-driven drawing of one shape at a time on an InkCanvas and reports the finished
 * shape. BeginDrawing swaps in the drawing cursor and hooks the canvas mouse events. A left press
 * creates the shape through InitializeShape and places it at the press point, and each move hands
 * both points to DragResizeShape. The release takes the shape off the canvas and raises
 * DrawingFinished with its position and size. EndDrawing unhooks the events and clears the
 * per-drag state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace MedicalDrawingApp.Helpers
{
    /// <summary>
    /// Carries the shape with its type, top-left position on the canvas and size; when raised from
    /// a mouse release the shape is no longer on the canvas.
    /// </summary>
    public class ShapeDrawingFinishedEventArgs : EventArgs
    {
        public Shape Shape { get; }

        public Type ShapeType { get; }

        public Point PositionRelativeToCanvas { get; }

        public double Width { get; }

        public double Height { get; }

        public ShapeDrawingFinishedEventArgs(Shape shape, Type shapeType, Point positionRelativeToCanvas, double width, double height)
        {
            Shape = shape;
            ShapeType = shapeType;
            PositionRelativeToCanvas = positionRelativeToCanvas;
            Width = width;
            Height = height;
        }
    }

    public abstract class ShapeDrawerBase
    {
        private static int count;

        protected readonly InkCanvas _canvas;
        protected readonly Cursor _drawingCursor = null;
        protected bool _mouseDown = false;
        /// <summary>
        /// Set on each left press and cleared on reset; moves read its value only while _mouseDown
        /// is true.
        /// </summary>
        protected Point? _clickPoint = null;
        /// <summary>
        /// The cursor shown before the drawing cursor was applied, put back by EndDrawing.
        /// </summary>
        protected Cursor _tempCursor = null;

        private double strokeThickness;

        protected abstract void InitializeShape(Point clickPoint);

        protected abstract void DragResizeShape(Point firstClickPoint, Point movingPoint);

        public string Name => $"Drawer {count}";

        public virtual double StrokeThickness
        {
            get => strokeThickness;
            set
            {
                strokeThickness = value;
            }
        }

        public Color StrokeColor { get; set; }

        public bool Dashed { get; set; }

        public bool IsHighlighter { get; }

        public event EventHandler DrawingStarted;

        /// <summary>
        /// Virtual so a subclass can declare its own event, as ImageDrawer does.
        /// </summary>
        public virtual event EventHandler<ShapeDrawingFinishedEventArgs> DrawingFinished;

        protected Shape ShapeBeingDrawn { get; set; }

        public ShapeDrawerBase(InkCanvas canvas, bool isHighlighter)
        {
            IsHighlighter = isHighlighter;
            _canvas = canvas;
            count++;
        }

        public ShapeDrawerBase(InkCanvas canvas, Cursor onDrawingCursor, bool isHighlighter)
            : this(canvas, isHighlighter)
        {
            _drawingCursor = onDrawingCursor;
            count++;
        }

        public virtual void BeginDrawing()
        {
            // Ending first removes the handlers of any earlier BeginDrawing, so repeated calls do
            // not add each handler twice.
            EndDrawing();

            if (_drawingCursor != null)
            {
                _tempCursor = _canvas.Cursor;
                _canvas.Cursor = _drawingCursor;
            }

            SubscribeToCanvasEvents();
        }

        public virtual void EndDrawing()
        {
            // This restores the cursor saved by BeginDrawing, only while the drawing cursor is
            // shown, so the first BeginDrawing keeps the canvas's own cursor.
            if (_drawingCursor != null && _canvas.Cursor == _drawingCursor)
                _canvas.Cursor = _tempCursor;

            UnsubscribeToCanvasEvents();
            ResetState();
        }

        private void ResetState()
        {
            _mouseDown = false;
            ShapeBeingDrawn = null;
            _clickPoint = null;
        }

        private void SubscribeToCanvasEvents()
        {
            _canvas.MouseLeftButtonDown += Canvas_MouseDown;
            _canvas.MouseMove += Canvas_MouseMove;
            _canvas.MouseLeftButtonUp += Canvas_MouseUp;
        }

        private void UnsubscribeToCanvasEvents()
        {
            // Removing a handler that was never added does nothing, so EndDrawing can run before
            // any BeginDrawing.
            _canvas.MouseLeftButtonDown -= Canvas_MouseDown;
            _canvas.MouseMove -= Canvas_MouseMove;
            _canvas.MouseLeftButtonUp -= Canvas_MouseUp;
        }

        private void Canvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (_mouseDown)
            {
                // Position and size are read before the shape is removed and before ResetState
                // clears ShapeBeingDrawn.
                Point relativePos = new Point
                {
                    X = InkCanvas.GetLeft(ShapeBeingDrawn),
                    Y = InkCanvas.GetTop(ShapeBeingDrawn)
                };

                var args = new ShapeDrawingFinishedEventArgs(ShapeBeingDrawn, ShapeBeingDrawn.GetType(), relativePos, ShapeBeingDrawn.ActualWidth, ShapeBeingDrawn.ActualHeight);
                _canvas.Children.Remove(ShapeBeingDrawn);

                ResetState();
                // OnDrawingFinished runs after the state is reset and before listeners receive the
                // event.
                OnDrawingFinished();
                DrawingFinished?.Invoke(this, args);
            }
        }

        private void Canvas_MouseMove(object sender, MouseEventArgs e)
        {
            // The drag is always measured from the original press point, so subclasses rebuild the
            // shape from two points rather than from deltas.
            if (_mouseDown)
                DragResizeShape(_clickPoint.Value, e.GetPosition(_canvas));
        }

        private void Canvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A release outside the canvas never reached Canvas_MouseUp, so that shape is dropped.
            if (_mouseDown)
                _canvas.Children.Remove(ShapeBeingDrawn);

            _clickPoint = e.GetPosition(_canvas);
            _mouseDown = true;

            // Subclasses must set ShapeBeingDrawn inside InitializeShape, because the next lines
            // position it and add it to the canvas.
            InitializeShape(_clickPoint.Value);
            InkCanvas.SetLeft(ShapeBeingDrawn, _clickPoint.Value.X);
            InkCanvas.SetTop(ShapeBeingDrawn, _clickPoint.Value.Y);
            _canvas.Children.Add(ShapeBeingDrawn);

            DrawingStarted?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnDrawingFinished()
        {
        }
    }
}
