/*
 * Holds the argument key names that AppParameters.Parse looks up, one read-only string per
 * setting. The strings are the exact keys passed to the CliArgsDictionary lookups. Because of
 * this, the XAxis and YAxis properties match the text X-axis and Y-axis, and the image path key is
 * ImageLocation rather than the property's own name.
 */
namespace MedicalDrawingApp.Helpers
{
    public static class CliArguments
    {
        /// <summary>
        /// Changing any of these values changes which argument names callers must pass.
        /// </summary>
        public static readonly string ImageFilePath = "ImageLocation";
        public static readonly string FormFilePath = "Form";
        public static readonly string XAxis = "X-axis";
        public static readonly string YAxis = "Y-axis";
        public static readonly string ViewScale = "ViewScale";
        public static readonly string PenSizeSmall = "PenSizeSmall";
        public static readonly string PenSizeMedium = "PenSizeMedium";
        public static readonly string PenSizeLarge = "PenSizeLarge";
        public static readonly string InitialPenSize = "InitialPenSize";
        public static readonly string InitialColor = "InitialColor";
        public static readonly string InitialFontSize = "InitialFontSize";
        public static readonly string InitialFontFamily = "InitialFontFamily";
        public static readonly string InitialDrawingTool = "InitialDrawingTool";
        public static readonly string EraserSmall = "EraserSmall";
        public static readonly string EraserMedium = "EraserMedium";
        public static readonly string EraserLarge = "EraserLarge";
        public static readonly string IsHighlighter = "IsHighlighter";
        public static readonly string AdditionalImagePath = "AdditionalImagePath";
        public static readonly string AllowImageBrowse = "AllowImageBrowse";
        public static readonly string AllowScreenCapture = "AllowScreenCapture";
    }
}
