/*
 * Values stored through these accessors live in the element's own dependency property store. An
 * element that was never given a value reads the registered default: view scale 1.0,
 * DrawingTool.None, a null file name, ImageRotationFlip.None, and neutral width and height 0.0.
 * Each Get casts the stored object straight to the registered type, and each Set passes a value
 * already of that type. This keeps the two sides matched.
 */
using System.Windows;
using MedicalDrawingApp.Controls;
using MedicalDrawingApp.Helpers;

namespace MedicalDrawingApp.Extentions
{
    /// <summary>
    /// Values the drawing keeps on its elements: the canvas's view scale, and on each shape the
    /// tool that drew it and, for stamped images, the file, rotation and unrotated size. The
    /// accessors serve both as static calls and as extension methods.
    /// </summary>
    public static class AttachedProperties
    {
        /// <summary>
        /// The default of 1.0 means a canvas whose scale was never set reads as unscaled.
        /// </summary>
        public static readonly DependencyProperty ViewScaleProperty = DependencyProperty.RegisterAttached(
            "ViewScale", typeof(double), typeof(AttachedProperties), new PropertyMetadata(1.0));

        /// <summary>
        /// Shapes never tagged with a tool read None.
        /// </summary>
        public static readonly DependencyProperty DrawingToolProperty = DependencyProperty.RegisterAttached(
            "DrawingTool", typeof(DrawingTool), typeof(AttachedProperties), new PropertyMetadata(DrawingTool.None));

        /// <summary>
        /// Stays null on shapes that were not stamped from an image file.
        /// </summary>
        public static readonly DependencyProperty ImageFileNameProperty = DependencyProperty.RegisterAttached(
            "ImageFileName", typeof(string), typeof(AttachedProperties), new PropertyMetadata(null));

        /// <summary>
        /// Records the turn applied to the image, so the stored neutral size still describes the
        /// image before that turn.
        /// </summary>
        public static readonly DependencyProperty ImageRotationFlipProperty = DependencyProperty.RegisterAttached(
            "ImageRotationFlip", typeof(ImageRotationFlip), typeof(AttachedProperties), new PropertyMetadata(ImageRotationFlip.None));

        /// <summary>
        /// Width and height before any rotation; 0.0 until set.
        /// </summary>
        public static readonly DependencyProperty NeutralImageWidthProperty = DependencyProperty.RegisterAttached(
            "NeutralImageWidth", typeof(double), typeof(AttachedProperties), new PropertyMetadata(0.0));

        public static readonly DependencyProperty NeutralImageHeightProperty = DependencyProperty.RegisterAttached(
            "NeutralImageHeight", typeof(double), typeof(AttachedProperties), new PropertyMetadata(0.0));

        /// <summary>
        /// The this parameter lets any DependencyObject call these accessors directly, such as
        /// canvas.GetViewScale().
        /// </summary>
        public static double GetViewScale(this DependencyObject element) => (double)element.GetValue(ViewScaleProperty);

        public static void SetViewScale(this DependencyObject element, double value) => element.SetValue(ViewScaleProperty, value);

        public static DrawingTool GetDrawingTool(this DependencyObject element) => (DrawingTool)element.GetValue(DrawingToolProperty);

        public static void SetDrawingTool(this DependencyObject element, DrawingTool value) => element.SetValue(DrawingToolProperty, value);

        public static string GetImageFileName(this DependencyObject element) => (string)element.GetValue(ImageFileNameProperty);

        public static void SetImageFileName(this DependencyObject element, string value) => element.SetValue(ImageFileNameProperty, value);

        public static ImageRotationFlip GetImageRotationFlip(this DependencyObject element) => (ImageRotationFlip)element.GetValue(ImageRotationFlipProperty);

        public static void SetImageRotationFlip(this DependencyObject element, ImageRotationFlip value) => element.SetValue(ImageRotationFlipProperty, value);

        public static double GetNeutralImageWidth(this DependencyObject element) => (double)element.GetValue(NeutralImageWidthProperty);

        public static void SetNeutralImageWidth(this DependencyObject element, double value) => element.SetValue(NeutralImageWidthProperty, value);

        public static double GetNeutralImageHeight(this DependencyObject element) => (double)element.GetValue(NeutralImageHeightProperty);

        public static void SetNeutralImageHeight(this DependencyObject element, double value) => element.SetValue(NeutralImageHeightProperty, value);
    }
}
