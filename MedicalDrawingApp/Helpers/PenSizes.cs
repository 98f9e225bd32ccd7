/*
 * Keeps the three active pen sizes and the three active eraser sizes as process-wide static
 * values. Initialize must run first, since until then Small, Medium and Large read 0. The Default
 * constants supply values when no size argument is given. GetByName maps the exact, case-sensitive
 * names Small, Medium and Large to the current values and throws ArgumentOutOfRangeException for
 * any other name.
 */
namespace MedicalDrawingApp.Helpers
{
    public static class EraserSizes
    {
        public const int DefaultSmall = 20;
        public const int DefaultMedium = 55;
        public const int DefaultLarge = 75;

        public static int Small { get; private set; }
        public static int Medium { get; private set; }
        public static int Large { get; private set; }

        public static void Initialize(int small, int medium, int large)
        {
            Small = small;
            Medium = medium;
            Large = large;
        }

        public static int GetByName(string sizeName)
        {
            if (sizeName == "Small") return Small;
            else if (sizeName == "Medium") return Medium;
            else if (sizeName == "Large") return Large;
            else throw new System.ArgumentOutOfRangeException("sizeName");
        }
    }

    public static class PenSizes
    {
        public const int DefaultSmall = 2;
        public const int DefaultMedium = 4;
        public const int DefaultLarge = 6;

        /// <summary>
        /// ArrowDrawer compares stroke thickness against these values, so they must be set before a
        /// thickness is assigned there.
        /// </summary>
        public static int Small { get; private set; }
        public static int Medium { get; private set; }
        public static int Large { get; private set; }

        public static void Initialize(int small, int medium, int large)
        {
            Small = small;
            Medium = medium;
            Large = large;
        }

        public static int GetByName(string sizeName)
        {
            if (sizeName == "Small") return Small;
            else if (sizeName == "Medium") return Medium;
            else if (sizeName == "Large") return Large;
            else throw new System.ArgumentOutOfRangeException("sizeName");
        }
    }
}
