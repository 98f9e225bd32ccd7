/*
 * Small point helpers: FirstLeft and FirstTop return the second point when coordinates tie, and
 * DeltaX and DeltaY give new minus old.
 */
using System.Windows;

namespace MedicalDrawingApp.Helpers
{
    internal class PointMathHelper
    {
        public static Point FirstLeft(Point p1, Point p2)
        {
            return p1.X < p2.X ? p1 : p2;
        }

        public static Point FirstTop(Point p1, Point p2)
        {
            return p1.Y < p2.Y ? p1 : p2;
        }

        public static double DeltaX(Point old, Point @new)
        {
            return @new.X - old.X;
        }

        public static double DeltaY(Point old, Point @new)
        {
            return @new.Y - old.Y;
        }
    }
}
