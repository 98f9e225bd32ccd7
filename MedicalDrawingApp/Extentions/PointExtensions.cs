/*
 * Adds an offset helper to WPF Point: (2,3).Delta(1,-1) gives a new Point (3,2) and leaves the
 * original struct unchanged.
 */
using System.Windows;

namespace MedicalDrawingApp.Extentions
{
    public static class PointExtensions
    {
        public static Point Delta(this Point p, double dx, double dy)
        {
            return new Point()
            {
                X = p.X + dx,
                Y = p.Y + dy
            };
        }
    }
}
