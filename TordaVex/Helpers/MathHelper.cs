/*
 * Small geometry helpers for the designer canvas. Offsets are held as polar Vector values.
 * GetVector turns the gap between two points into an angle and a length, and Move adds such a
 * vector back to a point through cosine and sine; CloneHelper uses the pair to keep relative
 * layout when pasting. GetMostTopLeft and PointEquals compare canvas positions.
 */
using DocScanFx_Form_Editor.UserControls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace TordaVex.Helpers
{
    /// <summary>
    /// Immutable polar offset; the degree value is derived once from the radians.
    /// </summary>
    class Vector
    {
        public double AngleInDegrees { get; }

        public double AngleInRadians { get; }

        public double Length { get; }

        public Vector(double angleInRadians, double length)
        {
            AngleInRadians = angleInRadians;
            AngleInDegrees = AngleInRadians * (180 / Math.PI);

            Length = length;
        }
    }

    /// <summary>
    /// Extension methods for the System.Math
    /// </summary>
    static class MathHelper
    {
        /// <summary>
        /// Orders by Canvas.Left, then by Canvas.Top, and throws on an empty sequence.
        /// </summary>
        public static T GetMostTopLeft<T>(IEnumerable<T> elements) where T : UIElement
        {
            return elements.OrderBy(e => Canvas.GetLeft(e)).ThenBy(e => Canvas.GetTop(e)).First();
        }

        public static Point Move(this Point p, Vector v)
        {
            var x = p.X + (Math.Cos(v.AngleInRadians) * v.Length);
            var y = p.Y + (Math.Sin(v.AngleInRadians) * v.Length);

            return new Point(x, y);
        }

        public static Vector GetVector(Point p1, Point p2)
        {
            double x1 = p1.X;
            double y1 = p1.Y;

            double x2 = p2.X;
            double y2 = p2.Y;

            double squaredX = Math.Pow((x2 - x1), 2);
            double squaredY = Math.Pow((y2 - y1), 2);

            double len = Math.Sqrt(squaredY + squaredX);

            // Atan2 returns an angle in (-π, π]. For example, (0,0) to (3,4) gives a length of 5
            // and an angle of about 0.927 rad.
            var angle = Math.Atan2(y2 - y1, x2 - x1);

            return new Vector(angle, len);
        }

        public static bool PointEquals(Point p1, Point p2)
        {
            // The casts truncate toward zero, so 2.1 and 2.9 match, and so do -0.5 and 0.5.
            return (int)p1.X == (int)p2.X && (int)p1.Y == (int)p2.Y;
        }
    }
}
