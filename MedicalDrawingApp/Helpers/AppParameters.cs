/*
 * Turns command-line arguments into one settings object for the drawing session. Parse wraps the
 * raw arguments in a CliArgsDictionary and looks up each key named in CliArguments. Each value is
 * converted to its type, or a stated default is used, and the result goes to the private
 * constructor, so Parse is the only way to get an instance. Values fixed at startup are get-only,
 * while the Current* properties can be changed later. Parse leaves ActualViewScale, CurrentPenSize
 * and CurrentEraserSize at their type defaults.
 */
using MedicalDrawingApp.Extentions;
using System;
using System.IO;
using System.Windows.Media;

namespace MedicalDrawingApp.Helpers
{
    public class AppParameters
    {
        /// <summary>
        /// Opacity given to stroke and fill brushes when a drawer runs in highlighter mode, so 0.5
        /// draws at half strength over what lies beneath.
        /// </summary>
        public const double HighlighterOpacity = 0.5;

        public static AppParameters Parse(string[] cliArgs)
        {
            var dict = new CliArgsDictionary(cliArgs);

            string imageFilePath = dict.GetValue(CliArguments.ImageFilePath);
            string formFilePath = dict.GetValue(CliArguments.FormFilePath);

            // The image path is the one required argument: an absent, empty or nonexistent path
            // stops Parse with an ArgumentException before the remaining values are converted,
            // while the form path is not checked at all.
            if (string.IsNullOrEmpty(imageFilePath) || !File.Exists(imageFilePath))
                throw new ArgumentException(CliArguments.ImageFilePath + " argument is missing or file does not exist");

            double? viewScale = null;
            double xAxis = 0, yAxis = 0;

            // ViewScale stays null unless given; the lambda casts to double? so the parsed value
            // and the null default share one type.
            viewScale = dict.GetValueAs(CliArguments.ViewScale, str => (double?)double.Parse(str), default(double?));
            xAxis = dict.GetValueAs<double>(CliArguments.XAxis);
            yAxis = dict.GetValueAs<double>(CliArguments.YAxis);
            // Each pen and eraser size falls back to its Default constant from PenSizes or
            // EraserSizes, e.g. no PenSizeMedium argument gives 4.
            int penSmall = dict.GetValueAs<int>(CliArguments.PenSizeSmall, PenSizes.DefaultSmall);
            int penMedium = dict.GetValueAs<int>(CliArguments.PenSizeMedium, PenSizes.DefaultMedium);
            int penLarge = dict.GetValueAs<int>(CliArguments.PenSizeLarge, PenSizes.DefaultLarge);
            int eraserSmall = dict.GetValueAs<int>(CliArguments.EraserSmall, EraserSizes.DefaultSmall);
            int eraserMedium = dict.GetValueAs<int>(CliArguments.EraserMedium, EraserSizes.DefaultMedium);
            int eraserLarge = dict.GetValueAs<int>(CliArguments.EraserLarge, EraserSizes.DefaultLarge);

            // The size name is kept as text here and defaults to Medium; PenSizes.GetByName or
            // EraserSizes.GetByName reject it if it is not Small, Medium or Large.
            string penSizeName = dict.GetValue(CliArguments.InitialPenSize, "Medium");
            // The colour name must match a Colors property name exactly, case included, because
            // ColorHelper.FromName compares names with ==.
            Color initialColor = dict.GetValueAs(CliArguments.InitialColor, str => ColorHelper.FromName(str), Colors.Black);
            double initialFontSize = dict.GetValueAs<double>(CliArguments.InitialFontSize);
            FontFamily initialFontFamily = dict.GetValueAs(CliArguments.InitialFontFamily, f => new FontFamily(f), new FontFamily("Arial"));
            // Enum.Parse is called with ignoreCase set, so the tool name matches in any letter
            // case; without the argument the tool is DrawingTool.None.
            DrawingTool initialDrawingTool = dict.GetValueAs(CliArguments.InitialDrawingTool, str => (DrawingTool)Enum.Parse(typeof(DrawingTool), str, true), DrawingTool.None);
            bool isHighlighter = dict.GetValueAs<bool>(CliArguments.IsHighlighter);

            // Both stay as raw strings with null as the missing value; AllowImageBrowse is not
            // converted to a bool here.
            string additionalImagePath = dict.GetValue(CliArguments.AdditionalImagePath, null);
            string allowImageBrowse = dict.GetValue(CliArguments.AllowImageBrowse, null);

            bool allowScreenCapture = dict.GetValueAs<bool>(CliArguments.AllowScreenCapture, false);

            // AllowScreenCapture has a private setter, so only code inside the class, such as this
            // object initializer, can set it.
            return new AppParameters(imageFilePath, formFilePath, viewScale, xAxis, yAxis, penSmall, penMedium, penLarge, eraserSmall, eraserMedium, eraserLarge, penSizeName, isHighlighter, additionalImagePath, allowImageBrowse)
            {
                CurrentColor = initialColor,
                CurrentFontSize = initialFontSize,
                CurrentFontFamily = initialFontFamily,
                CurrentDrawingTool = initialDrawingTool,
                AllowScreenCapture = allowScreenCapture
            };
        }

        private AppParameters(string imageLocation, string form, double? viewScale, double xAxis, double yAxis, int penSizeSmall, int penSizeMedium, int penSizeLarge, int eraserSizeSmall,
                              int eraserSizeMedium, int eraserSizeLarge, string initialPenSizeName, bool isHighlighter, string additionalImagePath, string allowImageBrowse)
        {
            ImageLocation = imageLocation;
            FormFilePath = form;
            ViewScale = viewScale;
            XAxis = xAxis;
            YAxis = yAxis;
            PenSmallSize = penSizeSmall;
            PenMediumSize = penSizeMedium;
            PenLargeSize = penSizeLarge;
            EraserSmallSize = eraserSizeSmall;
            EraserMediumSize = eraserSizeMedium;
            EraserLargeSize = eraserSizeLarge;
            InitialPenSizeName = initialPenSizeName;
            IsHighlighter = isHighlighter;
            AdditionalImagePath = additionalImagePath;
            AllowImageBrowse = allowImageBrowse;
        }

        public string ImageLocation { get; }

        public string FormFilePath { get; }

        public double? ViewScale { get; }

        /// <summary>
        /// Unlike ViewScale, which holds the requested value from the arguments, this one is
        /// settable and is not filled by Parse.
        /// </summary>
        public double? ActualViewScale { get; set; }

        public double XAxis { get; }

        public double YAxis { get; }

        public int PenSmallSize { get; }

        public int PenMediumSize { get; }

        public int PenLargeSize { get; }

        public int EraserSmallSize { get; }

        public int EraserMediumSize { get; }

        public int EraserLargeSize { get; }

        public string InitialPenSizeName { get; }

        public int CurrentPenSize { get; set; }

        public int CurrentEraserSize { get; set; }

        public double CurrentFontSize { get; set; }

        public Color CurrentColor { get; set; }

        public FontFamily CurrentFontFamily { get; set; }

        public DrawingTool CurrentDrawingTool { get; set; }

        public bool IsHighlighter { get; }

        public string AdditionalImagePath { get; }

        public string AllowImageBrowse { get; }

        public bool AllowScreenCapture { get; private set; }
    }
}
