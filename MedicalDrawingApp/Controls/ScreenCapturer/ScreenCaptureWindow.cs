/*
 * Takes a PNG snapshot of one screen when constructed and shows it as the stretched background of
 * a borderless, topmost window laid over that screen. The user then drags a red rectangle on that
 * still picture. Mouse down records the start point and captures the mouse. Move redraws the
 * rectangle. Up maps the rectangle to snapshot pixels, crops the snapshot, sets ValidSelection and
 * raises SelectionChanged. Placement waits for SourceInitialized, since the device transform needs
 * the window's presentation source.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Screen = System.Windows.Forms.Screen;

namespace MedicalDrawingApp.Controls.ScreenCapturer
{
    /// <summary>
    /// Covers one screen with a still picture of it, on which the user drags the rectangle to
    /// capture.
    /// </summary>
    public class ScreenCaptureWindow : Window
    {
        /// <summary>
        /// Kept for PlaceOverScreen, which runs only after construction.
        /// </summary>
        private readonly Screen screen;
        /// <summary>
        /// Taken in the constructor, before the window is shown, so the window itself is not in the
        /// picture.
        /// </summary>
        private readonly BitmapImage screenPicture;
        private readonly Canvas canvas = new Canvas();
        private readonly Rectangle selection = new Rectangle { Stroke = Brushes.Red, StrokeThickness = 1, Visibility = Visibility.Collapsed };
        /// <summary>
        /// Null while no drag is under way; move and up events are ignored then.
        /// </summary>
        private Point? startPoint;

        /// <summary>
        /// Null until the mouse is released; false for an empty selection.
        /// </summary>
        public bool? ValidSelection { get; private set; }

        /// <summary>
        /// The selected part of the screen, in its own pixels.
        /// </summary>
        public CroppedBitmap SelectionBitmap { get; private set; }

        public event EventHandler SelectionChanged;

        public ScreenCaptureWindow(Screen screen)
        {
            this.screen = screen;
            screenPicture = TakePicture(screen);
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            Topmost = true;
            Cursor = Cursors.Cross;
            WindowStartupLocation = WindowStartupLocation.Manual;
            // With Stretch.Fill the whole snapshot spans the canvas whatever its size in window
            // units, which is what lets the mouse-up scale factors map canvas points to snapshot
            // pixels.
            canvas.Background = new ImageBrush(screenPicture) { Stretch = Stretch.Fill };
            canvas.Children.Add(selection);
            Content = canvas;
            // PresentationSource.FromVisual has nothing to return before the window has its native
            // handle, so placement waits for this event.
            SourceInitialized += (sender, e) => PlaceOverScreen();
            MouseLeftButtonDown += Window_MouseLeftButtonDown;
            MouseMove += Window_MouseMove;
            MouseLeftButtonUp += Window_MouseLeftButtonUp;
        }

        private static BitmapImage TakePicture(Screen screen)
        {
            var bounds = screen.Bounds;
            // The bitmap is sized in the screen's device pixels; CopyFromScreen copies from the
            // screen's top left to the bitmap's origin.
            using (var bitmap = new System.Drawing.Bitmap(bounds.Width, bounds.Height))
            using (var stream = new MemoryStream())
            {
                using (var graphics = System.Drawing.Graphics.FromImage(bitmap))
                    graphics.CopyFromScreen(bounds.Location, System.Drawing.Point.Empty, bounds.Size);
                bitmap.Save(stream, ImageFormat.Png);
                var picture = new BitmapImage();
                picture.BeginInit();
                // OnLoad decodes the stream during EndInit, so the picture stays usable after the
                // MemoryStream is disposed at the end of the using block.
                picture.CacheOption = BitmapCacheOption.OnLoad;
                picture.StreamSource = stream;
                picture.EndInit();
                return picture;
            }
        }

        /// <summary>
        /// The screen's bounds are in device pixels; the window is placed in device-independent
        /// units.
        /// </summary>
        private void PlaceOverScreen()
        {
            // At 150% scaling this matrix divides by 1.5, so a 1920 by 1080 screen at device X
            // 1920 gives Left 1280, Width 1280 and Height 720.
            var fromDevice = PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice;
            var bounds = screen.Bounds;
            var topLeft = fromDevice.Transform(new Point(bounds.Left, bounds.Top));
            var bottomRight = fromDevice.Transform(new Point(bounds.Right, bounds.Bottom));
            Left = topLeft.X;
            Top = topLeft.Y;
            Width = bottomRight.X - topLeft.X;
            Height = bottomRight.Y - topLeft.Y;
        }

        /// <summary>
        /// Rect built from two points normalizes them, so dragging up or left still gives a
        /// non-negative width and height.
        /// </summary>
        private Rect SelectedArea(Point point) => new Rect(startPoint.Value, point);

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            startPoint = e.GetPosition(canvas);
            selection.Visibility = Visibility.Visible;
            // Capture keeps move and up events coming to this window while the button is held.
            CaptureMouse();
        }

        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            if (startPoint == null)
                return;
            var area = SelectedArea(e.GetPosition(canvas));
            Canvas.SetLeft(selection, area.X);
            Canvas.SetTop(selection, area.Y);
            selection.Width = area.Width;
            selection.Height = area.Height;
        }

        private void Window_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (startPoint == null)
                return;
            ReleaseMouseCapture();
            var area = SelectedArea(e.GetPosition(canvas));
            // From window units to the picture's pixels.
            double scaleX = screenPicture.PixelWidth / canvas.ActualWidth, scaleY = screenPicture.PixelHeight / canvas.ActualHeight;
            var pixels = new Int32Rect((int)(area.X * scaleX), (int)(area.Y * scaleY), (int)(area.Width * scaleX), (int)(area.Height * scaleY));
            // Trims the crop at the right and bottom edges: at X 1900 with width 50 on a
            // 1920-pixel picture, the width becomes 20.
            pixels.Width = Math.Min(pixels.Width, screenPicture.PixelWidth - pixels.X);
            pixels.Height = Math.Min(pixels.Height, screenPicture.PixelHeight - pixels.Y);
            // A click without a drag truncates to zero width or height and counts as invalid.
            ValidSelection = pixels.Width > 0 && pixels.Height > 0;
            if (ValidSelection.Value)
                SelectionBitmap = new CroppedBitmap(screenPicture, pixels);
            // Cleared so further moves do nothing until the next button down.
            startPoint = null;
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
