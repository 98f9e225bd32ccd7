using System.Drawing;

namespace MedicalDrawingApp.Controls.ScreenCapturer
{
    /// <summary>
    /// Contains useful WPF type extension methods often used in this assembly.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Converts a WPF <see cref="System.Windows.Point"/> into a <see cref="System.Drawing.Point"/>.
        /// </summary>
        /// <param name="p">A <see cref="System.Windows.Point"/> to convert.</param>
        /// <returns>A <see cref="System.Drawing.Point"/> object with same X and Y coordinates.</returns>
        public static Point ToDrawingPoint(this System.Windows.Point p)
        {
            // The cast truncates toward zero, so 2.9 becomes 2 and -2.9 becomes -2.
            return new Point((int)p.X, (int)p.Y);
        }
    }
}
