/*
 * Wraps a single WPF Shape as the content of a draggable, resizable control placed on an
 * InkCanvas, and hands the shape back when editing ends. Each constructor copies the shape's
 * InkCanvas left and top onto the control. UserControl_Loaded then fetches the thumbs from the
 * template and shows the ones that suit the shape: two endpoint thumbs for a Line, and a move
 * thumb for a Polyline or an image. The DragDelta handlers change the shape's size, the control's
 * position or the line's end point, each limited by the parent InkCanvas's actual size; the corner
 * handlers go through SetWidthAndHeight, which also enforces a 30-unit minimum. The rotation
 * handlers turn an image background a quarter turn, invert the kept aspect ratio and step the
 * rotation state stored on the shape, and ExtractShape later uses that state to record the image's
 * unrotated dimensions.
 */
namespace MedicalDrawingApp.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Shapes;
    using Extentions;
    using Helpers;
    using static System.Windows.Controls.InkCanvas;

    /// <summary>
    /// Interaction logic for ShapeResizer.xaml
    /// </summary>
    public partial class ShapeResizer : UserControl
    {
        /// <summary>
        /// Template parts looked up in UserControl_Loaded; they stay null until the control has
        /// loaded, so the drag handlers and CenterMoveThumb depend on Loaded having run.
        /// </summary>
        private Thumb topRightThumb;
        private Thumb topLeftThumb;
        private Thumb bottomRightThumb;
        private Thumb bottomLeftThumb;
        private Thumb firstLineThumb;
        private Thumb secondLineThumb;
        private Thumb moveThumb;
        /// <summary>
        /// The wrapped shape, which is also the control's Content until ExtractShape detaches it.
        /// </summary>
        private readonly Shape _shape;
        /// <summary>
        /// Width divided by height, applied as height = width / ratio; when it is null no ratio is
        /// kept, even with Shift held.
        /// </summary>
        private double? _aspectRatio;

        /// <summary>
        /// Reads and writes the rotation state on the shape itself through extension methods, so
        /// the state stays with the shape after ExtractShape returns it.
        /// </summary>
        public ImageRotationFlip ImageRotationFlip
        {
            get { return _shape.GetImageRotationFlip(); }
            set { _shape.SetImageRotationFlip(value); }
        }

        /// <summary>
        /// Overload resolution picks this constructor for a Line and the Shape one for other
        /// shapes; the control takes over the shape's InkCanvas left and top so it appears where
        /// the shape was.
        /// </summary>
        public ShapeResizer(Line line)
        {
            InitializeComponent();
            Content = line;

            _shape = line;
            SetLeft(this, GetLeft(line));
            SetTop(this, GetTop(line));

            _aspectRatio = null;
        }

        public ShapeResizer(Shape shape)
        {
            InitializeComponent();
            Content = shape;

            _shape = shape;
            SetLeft(this, GetLeft(shape));
            SetTop(this, GetTop(shape));

            _aspectRatio = null;
        }

        /// <summary>
        /// Only this constructor enables aspect-ratio resizing; with a ratio of 2, a shape 200 wide
        /// becomes 100 high while Shift is held.
        /// </summary>
        public ShapeResizer(Shape shape, double aspectRatio)
            : this(shape)
        {
            _aspectRatio = aspectRatio;
        }

        private bool ShouldKeepAspectRatio
        {
            // Shift must be held alone: Shift together with Ctrl or Alt does not equal
            // ModifierKeys.Shift, so those drags resize freely.
            get => _aspectRatio.HasValue && Keyboard.Modifiers == ModifierKeys.Shift;
        }

        private void BottomRightThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var width = _shape.Width + e.HorizontalChange;
            // With Shift held and a ratio given, height follows width: ratio 2 and width 200 give
            // height 100, and the vertical drag is ignored. The bottom edge moves by the height change.
            var height = ShouldKeepAspectRatio ? width / _aspectRatio.Value : _shape.Height + e.VerticalChange;
            SetWidthAndHeight(width, height, e.HorizontalChange, height - _shape.Height, out _, out _);
            CenterMoveThumb();
        }

        /// <summary>
        /// Dragging the left edge by dx changes the width by -dx, and the control moves by dx only
        /// when the width was accepted, so the right edge stays put; for example, width 100 at left
        /// 50 dragged by -10 becomes width 110 at left 40.
        /// </summary>
        private void BottomLeftThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var width = _shape.Width - e.HorizontalChange;
            var height = ShouldKeepAspectRatio ? width / _aspectRatio.Value : _shape.Height + e.VerticalChange;
            SetWidthAndHeight(width, height, e.HorizontalChange, height - _shape.Height, out var widthResized, out _);
            
            if (widthResized)
            {
                var left = GetLeft(this);
                var edit = left + e.HorizontalChange;
                SetLeft(this, edit);
            }

            CenterMoveThumb();
        }

        private void TopLeftThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var width = _shape.Width - e.HorizontalChange;
            var height = ShouldKeepAspectRatio ? width / _aspectRatio.Value : _shape.Height - e.VerticalChange;
            // The top edge moves by the height change, which is the vertical drag only without a kept ratio.
            var dy = _shape.Height - height;
            
            // Example without Shift: height 100 dragged down by 20 gives height 80 and dy 20, so
            // after an accepted resize the top moves down 20 and the bottom stays.
            SetWidthAndHeight(width, height, e.HorizontalChange, dy, out var widthResized, out var heightResized);
            
            if (widthResized)
            {
                var left = GetLeft(this);
                var edit = left + e.HorizontalChange;
                SetLeft(this, edit);
            }

            if (heightResized)
            {
                var top = GetTop(this);
                var edit = top + dy;
                SetTop(this, edit);
            }

            CenterMoveThumb();
        }

        /// <summary>
        /// Width grows to the right without moving the control; only the top edge shifts, by dy,
        /// and only when the new height is accepted.
        /// </summary>
        private void TopRightThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var width = _shape.Width + e.HorizontalChange;
            var height = ShouldKeepAspectRatio ? width / _aspectRatio.Value : _shape.Height - e.VerticalChange;
            var dy = _shape.Height - height;
            
            SetWidthAndHeight(width, height, e.HorizontalChange, dy, out _, out var heightResized);

            if (heightResized)
            {
                var top = GetTop(this);
                var edit = top + dy;
                SetTop(this, edit);
            }
            CenterMoveThumb();
        }

        /// <summary>
        /// Applies each dimension on its own and reports which ones were applied, so callers move
        /// only the matching edges. A size is accepted when it is at least 30, when it keeps the
        /// far edge inside the InkCanvas unless its delta is zero or negative, and when the
        /// control's near edge is not off the canvas unless its delta is zero or positive. For
        /// example, width 29 is always rejected, and at left 0 on a canvas 500 wide, width 520 with
        /// dx 20 is rejected.
        /// </summary>
        private void SetWidthAndHeight(double width, double height, double dx, double dy, out bool widthResized, out bool heightResized)
        {
            var left = GetLeft(this);
            var top = GetTop(this);

            // Expects the control to be a direct child of an InkCanvas, whose actual size is the
            // limit for every edit.
            var inkCanvas = Parent as InkCanvas;
            if (width >= 30 && (width + left < inkCanvas.ActualWidth || dx <= 0) && (left >= 0 || dx >= 0))
            {
                _shape.Width = width;
                widthResized = true;
            }
            else
            {
                widthResized = false;
            }

            if (height >= 30 && (height + top < inkCanvas.ActualHeight || dy <= 0) && (top >= 0 || dy >= 0))
            {
                _shape.Height = height;
                heightResized = true;
            }
            else
            {
                heightResized = false;
            }
        }

        /// <summary>
        /// Moves the whole control, but only when both the new right edge and the new bottom edge
        /// stay inside the InkCanvas. Afterwards a negative left or top is set to 0 in either case;
        /// for example, left 5 dragged by -10 first becomes -5 and is then replaced by 0.
        /// </summary>
        private void MoveThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var horizontalChange = e.HorizontalChange;
            var verticalChange = e.VerticalChange;
            
            var left = GetLeft(this);
            var top = GetTop(this);

            var editedLeft = left + horizontalChange;
            var editedTop = top + verticalChange;

            var inkCanvas = Parent as InkCanvas;
            if (editedLeft + ActualWidth < inkCanvas.ActualWidth && editedTop + ActualHeight < inkCanvas.ActualHeight)
            {
                SetLeft(this, editedLeft);
                SetTop(this, editedTop);
            }
            if (editedLeft < 0)
            {
                SetLeft(this, 0);
            }
            if (editedTop < 0)
            {
                SetTop(this, 0);
            }
        }

        /// <summary>
        /// Ends editing and returns the shape with the control's current position copied onto it,
        /// so the shape can be added back to the InkCanvas on its own.
        /// </summary>
        public Shape ExtractShape()
        {
            Content = null; // remove adorners

            // set left and top
            SetLeft(_shape, GetLeft(this));
            SetTop(_shape, GetTop(this));

            if (_shape.GetDrawingTool() == DrawingTool.Image)
            {
                // global knowledge of the image rotation
                _shape.SetValue(AttachedProperties.ImageRotationFlipProperty, ImageRotationFlip);

                double neutralWidth;
                double neutralHeight;
                // Right90 and Left90 are quarter turns that swap the displayed sides, while
                // VerticalFlip is reached after two quarter turns and keeps them. For example, a
                // 200x100 image turned Right90 shows as 100x200, so the neutral size recorded is
                // 200x100.
                if (ImageRotationFlip == ImageRotationFlip.None || ImageRotationFlip == ImageRotationFlip.VerticalFlip)
                {
                    neutralWidth = _shape.ActualWidth;
                    neutralHeight = _shape.ActualHeight;
                }
                else
                {
                    neutralWidth = _shape.ActualHeight;
                    neutralHeight = _shape.ActualWidth;
                }
                _shape.SetNeutralImageHeight(neutralHeight);
                _shape.SetNeutralImageWidth(neutralWidth);
            }

            return _shape;
        }

        /// <summary>
        /// Must run before any drag or rotate handler, because those use the thumb fields. Shapes
        /// that are not a Line, a Polyline or an image keep the template's default thumb
        /// visibility.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // get the resizing thumbs.
            topRightThumb = (Thumb)GetTemplateChild("topRightThumb");
            topLeftThumb = (Thumb)GetTemplateChild("topLeftThumb");
            bottomRightThumb = (Thumb)GetTemplateChild("bottomRightThumb");
            bottomLeftThumb = (Thumb)GetTemplateChild("bottomLeftThumb");
            firstLineThumb = (Thumb)GetTemplateChild("firstLineThumb");
            secondLineThumb = (Thumb)GetTemplateChild("secondLineThumb");
            moveThumb = (Thumb)GetTemplateChild("moveThumb");
            var drawingTool = (DrawingTool)_shape.GetValue(AttachedProperties.DrawingToolProperty);

            if (_shape is Line line)
            {
                topRightThumb.Visibility = Visibility.Collapsed;
                topLeftThumb.Visibility = Visibility.Collapsed;
                bottomRightThumb.Visibility = Visibility.Collapsed;
                bottomLeftThumb.Visibility = Visibility.Collapsed;
                firstLineThumb.Visibility = Visibility.Visible;
                secondLineThumb.Visibility = Visibility.Visible;
                
                // Places the second endpoint thumb 10 units up and to the left of (X2, Y2), in the
                // control's own coordinates.
                Canvas.SetLeft(secondLineThumb, line.X2 - 10);
                Canvas.SetTop(secondLineThumb, line.Y2 - 10);
            }
            else if (_shape is Polyline)
            {
                topRightThumb.Visibility = Visibility.Collapsed;
                topLeftThumb.Visibility = Visibility.Collapsed;
                bottomRightThumb.Visibility = Visibility.Collapsed;
                bottomLeftThumb.Visibility = Visibility.Collapsed;
                firstLineThumb.Visibility = Visibility.Collapsed;
                secondLineThumb.Visibility = Visibility.Collapsed;
                moveThumb.Visibility = Visibility.Visible;
                CenterMoveThumb();
            }
            else if (drawingTool == DrawingTool.Image)
            {
                moveThumb.Visibility = Visibility.Visible;
                CenterMoveThumb();
            }
        }

        /// <summary>
        /// Refreshes the move thumb's layout so its actual size is measured, then centres it in the
        /// control; a 200x100 control with a 20x20 thumb puts it at (90, 40).
        /// </summary>
        private void CenterMoveThumb()
        {
            moveThumb.UpdateLayout();
            Canvas.SetLeft(moveThumb, ActualWidth/2 - moveThumb.ActualWidth/2);
            Canvas.SetTop(moveThumb, ActualHeight/2 - moveThumb.ActualHeight/2);
        }

        /// <summary>
        /// Moves the whole control, and the line with it, instead of editing the line's
        /// coordinates. Each axis is applied separately, and only if the new left or top stays
        /// above 0 and the far end plus the thumb's size stays inside the InkCanvas.
        /// </summary>
        private void FirstLineThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var left = GetLeft(this);
            var top = GetTop(this);

            var line = (Line)_shape;
            var inkCanvas = (InkCanvas)Parent;

            if (left + line.X2 + e.HorizontalChange + firstLineThumb.ActualWidth < inkCanvas.ActualWidth
                && left + e.HorizontalChange > 0)
            {
                SetLeft(this, left + e.HorizontalChange);
            }

            if (top + line.Y2 + e.VerticalChange + firstLineThumb.ActualHeight < inkCanvas.ActualHeight
                && top + e.VerticalChange > 0)
            {
                SetTop(this, top + e.VerticalChange);
            }
        }

        /// <summary>
        /// Follows the mouse position rather than the drag delta: X2 and Y2 become the pointer's
        /// coordinates inside the control, and the thumb is placed around them, offset by half its
        /// width. The update is skipped when the end would come within one thumb size of the
        /// InkCanvas's right or bottom edge, or when the pointer is at or beyond its left or top
        /// edge.
        /// </summary>
        private void SecondLineThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var left = GetLeft(this);
            var top = GetTop(this);

            var line = (Line)_shape;
            var positionInResizer = Mouse.GetPosition(this);

            var inkCanvas = (InkCanvas) Parent;
            var positionInInkCanvas = Mouse.GetPosition(inkCanvas);

            if (left + positionInResizer.X + firstLineThumb.ActualWidth < inkCanvas.ActualWidth
                && top + positionInResizer.Y + firstLineThumb.ActualHeight < inkCanvas.ActualHeight
                && positionInInkCanvas.X > 0 && positionInInkCanvas.Y > 0)
            {
                line.X2 = positionInResizer.X;
                line.Y2 = positionInResizer.Y;
                Canvas.SetLeft(secondLineThumb, positionInResizer.X - secondLineThumb.ActualWidth / 2);
                Canvas.SetTop(secondLineThumb, positionInResizer.Y - secondLineThumb.ActualWidth / 2);
            }
        }

        /// <summary>
        /// Turns the image background a quarter turn clockwise and refreshes the layout so that
        /// CenterMoveThumb reads the new size. It then steps the stored state from None to Right90,
        /// then VerticalFlip, then Left90, then back to None; the left handler steps the same cycle
        /// backwards, so four clicks in either direction return to None.
        /// </summary>
        private void RotateRight90Degrees_Click(object sender, RoutedEventArgs e)
        {
            RotateImage(System.Drawing.RotateFlipType.Rotate90FlipNone);
            UpdateLayout();
            CenterMoveThumb();
            switch (ImageRotationFlip)
            {
                case ImageRotationFlip.None:
                    ImageRotationFlip = ImageRotationFlip.Right90;
                    break;
                case ImageRotationFlip.Right90:
                    ImageRotationFlip = ImageRotationFlip.VerticalFlip;
                    break;
                case ImageRotationFlip.Left90:
                    ImageRotationFlip = ImageRotationFlip.None;
                    break;
                case ImageRotationFlip.VerticalFlip:
                    ImageRotationFlip = ImageRotationFlip.Left90;
                    break;
                default:
                    // Any value outside the four-step cycle is rejected.
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void RotateLeft90Degrees_Click(object sender, RoutedEventArgs e)
        {
            // Rotate270FlipNone is a quarter turn counterclockwise.
            RotateImage(System.Drawing.RotateFlipType.Rotate270FlipNone);
            UpdateLayout();
            CenterMoveThumb();
            switch (ImageRotationFlip)
            {
                case ImageRotationFlip.None:
                    ImageRotationFlip = ImageRotationFlip.Left90;
                    break;
                case ImageRotationFlip.Right90:
                    ImageRotationFlip = ImageRotationFlip.None;
                    break;
                case ImageRotationFlip.Left90:
                    ImageRotationFlip = ImageRotationFlip.VerticalFlip;
                    break;
                case ImageRotationFlip.VerticalFlip:
                    ImageRotationFlip = ImageRotationFlip.Right90;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void RotateImage(System.Drawing.RotateFlipType rotationType)
        {
            // Acts only on a Rectangle filled with an ImageBrush that holds a BitmapSource; any
            // other shape, and the ratio, are left unchanged.
            if (_shape is System.Windows.Shapes.Rectangle && _shape.Fill is System.Windows.Media.ImageBrush imageBrush &&
                imageBrush.ImageSource is System.Windows.Media.Imaging.BitmapSource source)
            {
                _shape.RotateImageBackground(rotationType);
                // A quarter turn swaps width and height, so the ratio is inverted and 2 becomes
                // 0.5; a null ratio stays null, because lifted division with null yields null.
                _aspectRatio = 1 / _aspectRatio; // invert
            }
        }
    }
}
