/*
 * Places a picture on an InkCanvas as a Rectangle filled with an ImageBrush. It is built from a
 * file path or a cropped bitmap, recording the pixel size and the width-to-height ratio. The image
 * can then be dragged out through the base mouse flow and resized with that ratio. InsertAtCenter
 * instead places it centred at once and raises DrawingFinished itself.
 */
using MedicalDrawingApp.Extentions;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace MedicalDrawingApp.Helpers
{
    public class ImageDrawer : ShapeDrawer<Rectangle>
    {
        public override event EventHandler<ShapeDrawingFinishedEventArgs> DrawingFinished;

        public Brush Background { get; set; }

        public double AspectRatio { get; }

        public int ImageWidth { get; private set; }

        public int ImageHeight { get; private set; }

        /// <summary>
        /// Images have no outline: thickness always reads 0 and assigned values are dropped.
        /// </summary>
        public override double StrokeThickness { get => 0; set { } }

        public string ImagePath { get; }

        public ImageDrawer(InkCanvas canvas, Cursor onDrawingCursor, string imagePath)
            : base(canvas, onDrawingCursor, false)
        {
            // UriKind.Absolute makes a relative path throw UriFormatException; the pixel sizes
            // come from the decoded bitmap.
            BitmapImage bitmapSource = new BitmapImage(new Uri(imagePath, UriKind.Absolute));
            ImageBrush background = new ImageBrush(bitmapSource);
            Background = background;
            AspectRatio = (double)bitmapSource.PixelWidth / bitmapSource.PixelHeight;
            ImageWidth = bitmapSource.PixelWidth;
            ImageHeight = bitmapSource.PixelHeight;
            ImagePath = imagePath;
        }

        public ImageDrawer(InkCanvas canvas, Cursor onDrawingCursor, CroppedBitmap croppedBitmap)
            : base(canvas, onDrawingCursor, false)
        {
            ImageBrush background = new ImageBrush(croppedBitmap);
            Background = background;
            AspectRatio = (double)croppedBitmap.PixelWidth / croppedBitmap.PixelHeight;
            ImageWidth = croppedBitmap.PixelWidth;
            ImageHeight = croppedBitmap.PixelHeight;
            // Cropped images have no file path, so InsertAtCenter attaches no file name to them.
            ImagePath = null;
        }

        protected override void InitializeShape(Point clickPoint)
        {
            ShapeBeingDrawn = new Rectangle()
            {
                Width = ImageWidth,
                Height = ImageHeight,
                Fill = Background
            };

            _canvas.Children.Add(ShapeBeingDrawn);
        }

        public void InsertAtCenter()
        {
            // BeginDrawing resets any earlier state, and InitializeShape creates the rectangle and
            // adds it to the canvas without waiting for a click.
            BeginDrawing();
            InitializeShape(new Point(0, 0));

            // An image wider than the canvas is shrunk to half the canvas width with its ratio
            // kept, e.g. 2000x1000 on a 1200-wide canvas becomes 600x300; the smaller size stays
            // in ImageWidth and ImageHeight for later calls.
            if (ImageWidth > _canvas.ActualWidth)
            {
                int newWidth = (int)_canvas.ActualWidth / 2;
                double ratio = (double)ImageWidth / ImageHeight;
                int newHeight = (int)(newWidth / ratio);
                ImageWidth = newWidth;
                ImageHeight = newHeight;
            }

            // Centring uses the canvas Width and Height, not the ActualWidth used for the shrink
            // test.
            double x = (_canvas.Width - ImageWidth) / 2;
            double y = (_canvas.Height - ImageHeight) / 2;
            Point clickPoint = new Point(x, y);
            InkCanvas.SetLeft(ShapeBeingDrawn, x);
            InkCanvas.SetTop(ShapeBeingDrawn, y);
            ShapeBeingDrawn.Width = ImageWidth;
            ShapeBeingDrawn.Height = ImageHeight;

            if (!string.IsNullOrEmpty(ImagePath))
            {
                string filename = System.IO.Path.GetFileName(ImagePath);
                ShapeBeingDrawn.SetValue(AttachedProperties.ImageFileNameProperty, filename);
            }

            // The event arguments are built before EndDrawing, which clears ShapeBeingDrawn.
            ShapeDrawingFinishedEventArgs args = new ShapeDrawingFinishedEventArgs(ShapeBeingDrawn, typeof(Rectangle), clickPoint, ImageWidth, ImageHeight);

            EndDrawing();
            DrawingFinished?.Invoke(this, args);
        }

        protected override void DragResizeShape(Point firstClickPoint, Point movingPoint)
        {
            ShapeBeingDrawn.DragResize(firstClickPoint, movingPoint, AspectRatio);
        }
    }
}
