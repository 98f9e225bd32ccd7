/*
 * Draws a block arrow on an InkCanvas while the mouse is dragged. The base class calls
 * InitializeShape on press and DragResizeShape on each move. Each move replaces the previous
 * preview with a new Polyline. That polyline is built as a horizontal arrow from the press point,
 * rotated toward the pointer and offset so its points are relative to the press point. Size scales
 * the body and head and follows StrokeThickness, and IsSolid chooses a filled shape or an outline.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace MedicalDrawingApp.Helpers
{
    public class ArrowDrawer : ShapeDrawerBase
    {
        public const double SmallSize = 1d;
        public const double MediumSize = 2d;
        public const double LargeSize = 3d;

        private const int MinArrowLength = 150;

        /// <summary>
        /// Setting a thickness also picks Size: the value must equal PenSizes.Small, Medium or
        /// Large at that moment, checked in that order, and any other value throws
        /// InvalidProgramException after the base value has already been stored.
        /// </summary>
        public override double StrokeThickness
        {
            get { return base.StrokeThickness; }
            set
            {
                base.StrokeThickness = value;

                if (value == PenSizes.Small) Size = SmallSize;
                else if (value == PenSizes.Medium) Size = MediumSize;
                else if (value == PenSizes.Large) Size = LargeSize;
                else throw new InvalidProgramException();
            }
        }

        public double Size { get; set; } = SmallSize;

        public bool IsSolid { get; set; } = false;

        public ArrowDrawer(InkCanvas canvas, System.Windows.Input.Cursor onDrawingCursor, bool isHighlighter)
            : base(canvas, onDrawingCursor, isHighlighter)
        {
        }

        /// <summary>
        /// The empty Polyline only gives the base class a shape to position and add on mouse down;
        /// the first move long enough to draw replaces it.
        /// </summary>
        protected override void InitializeShape(Point clickPoint)
        {
            ShapeBeingDrawn = new Polyline();
        }

        protected override void DragResizeShape(Point firstClickPoint, Point movingPoint)
        {
            // Drags shorter than 150 units leave the current preview as it is, which also keeps
            // GetAngleFor away from a zero distance.
            if (Length(firstClickPoint, movingPoint) < MinArrowLength)
                return;

            if (ShapeBeingDrawn != null)
                _canvas.Children.Remove(ShapeBeingDrawn);

            Polyline arrow = DrawArrowBetween(firstClickPoint, movingPoint);

            // Points are shifted so the press point becomes (0,0), and the polyline is then placed
            // at that point through the InkCanvas Left and Top properties, which the base class
            // reads on mouse up.
            for (int i = 0; i < arrow.Points.Count; i++)
            {
                Point p = arrow.Points[i];
                arrow.Points[i] = new Point(p.X - firstClickPoint.X, p.Y - firstClickPoint.Y);
            }

            InkCanvas.SetLeft(arrow, firstClickPoint.X);
            InkCanvas.SetTop(arrow, firstClickPoint.Y);

            ShapeBeingDrawn = arrow;
            _canvas.Children.Add(ShapeBeingDrawn);
        }

        private Polyline DrawArrowBetween(Point p1, Point p2)
        {
            // The arrow is first laid out along the positive X axis with the real drag length,
            // then turned by the drag's angle.
            double length = Length(p1, p2);
            Point p2transposed = new Point(p1.X + length, p1.Y);
            double theta = GetAngleFor(p1, p2);
            return DrawCastedArrow(p1, p2transposed, theta);
        }

        private Polyline DrawCastedArrow(Point p1, Point p2, double theta)
        {
            // The base width of the main body
            double bodyWidth = 20 * Size;

            // The elongation of the arrow head
            double headElongation = 20 * Size;

            // The width of the arrow head
            double headWidth = 80 * Size;

            // With Size 1 the body spans 40 units across and the head 80 across and 80 along the
            // axis; for p1 (0,0) and length 200 the points run A(0,0), B(0,-20), C(120,-20),
            // D(120,-40), E(200,0), F(120,40), G(120,20), H(0,20) and back to A.
            double length = Length(p1, p2);
            p2 = new Point(p1.X + length, p1.Y);

            PointCollection points = new PointCollection();
            points.Add(p1); // A
            points.Add(new Point(p1.X, p1.Y - bodyWidth)); // B
            points.Add(new Point(p2.X - headWidth, p1.Y - bodyWidth)); // C
            points.Add(new Point(p2.X - headWidth, p1.Y - bodyWidth - headElongation)); // D
            points.Add(new Point(p2.X, p1.Y)); // E
            points.Add(new Point(p2.X - headWidth, p1.Y + bodyWidth + headElongation)); // F
            points.Add(new Point(p2.X - headWidth, p1.Y + bodyWidth)); // G
            points.Add(new Point(p1.X, p1.Y + bodyWidth)); // H
            points.Add(p1); // I

            // Every point is rotated about p1, so the tail stays at the press point and the tip E
            // lands on the pointer, up to rounding.
            for (int i = 0; i < points.Count; i++)
            {
                Point p = points[i];
                points[i] = RotatePoint(p, p1, theta);
            }

            Polyline polyline;

            // An outline uses the colour as stroke with a transparent fill, and a solid arrow uses
            // it as fill with zero stroke; both ignore hit testing, so the mouse passes through
            // them to the canvas.
            if (!IsSolid)
                polyline = new Polyline()
                {
                    Points = points,
                    StrokeThickness = StrokeThickness,
                    Stroke = new SolidColorBrush(StrokeColor) { Opacity = IsHighlighter ? AppParameters.HighlighterOpacity : 1d },
                    IsHitTestVisible = false,
                    IsEnabled = false,
                    Fill = Brushes.Transparent
                };
            else
                polyline = new Polyline()
                {
                    Points = points,
                    StrokeThickness = 0d,
                    IsHitTestVisible = false,
                    IsEnabled = false,
                    Fill = new SolidColorBrush(StrokeColor) { Opacity = IsHighlighter ? AppParameters.HighlighterOpacity : 1d }
                };


            return polyline;
        }

        private Point RotatePoint(Point pointToRotate, Point aroundPoint, double angle)
        {
            double aroundX = aroundPoint.X;
            double aroundY = aroundPoint.Y;

            angle = DegToRad(angle);

            // Standard 2D rotation about aroundPoint; with Y pointing down on screen a positive
            // angle turns clockwise.
            double x = (Math.Cos(angle) * (pointToRotate.X - aroundX) - Math.Sin(angle) * (pointToRotate.Y - aroundY) + aroundX);
            double y = (Math.Sin(angle) * (pointToRotate.X - aroundX) + Math.Cos(angle) * (pointToRotate.Y - aroundY) + aroundY);

            // Coordinates are rounded to whole units.
            return new Point(Math.Round(x), Math.Round(y));
        }

        /// <summary>
        /// Returns the drag direction in degrees from 0 up to 360, measured clockwise from the
        /// positive X axis in screen coordinates, starting from the arccosine of horizontal over
        /// full distance. Example: p1 (0,0), p2 (100,-100) gives cosine 0.707 and 45 degrees, and
        /// being up and right returns 315; p2 (-100,100) returns 135.
        /// </summary>
        private double GetAngleFor(Point p1, Point p2)
        {
            bool isLeft = p2.X < p1.X;
            bool isAbove = p2.Y < p1.Y;
            bool isFourthQuadrant = isAbove && p2.X >= p1.X;

            Point p2Horizontal = new Point(p2.X, p1.Y);

            double distance = Length(p1, p2);
            double verticalDistance = Length(p2, p2Horizontal);
            double horizontalDistance = Length(p1, p2Horizontal);

            double cosine = horizontalDistance / distance;
            double angle = Math.Acos(cosine);
            angle = RadToDeg(angle);

            if (isFourthQuadrant)
                return 360 - angle;
            else if (isLeft && isAbove)
                return 180 + angle;
            else if (isLeft)
                return 180 - angle;

            return angle;
        }

        private double RadToDeg(double rad) => rad * (180 / Math.PI);

        private double DegToRad(double deg) => deg / (180) * Math.PI;

        private double Length(Point p1, Point p2) => Math.Sqrt(Math.Pow(p1.X - p2.X, 2) + Math.Pow(p1.Y - p2.Y, 2));
    }
}
