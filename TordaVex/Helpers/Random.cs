/*
 * Produces random opaque colours from one shared generator, seeded from the clock when the class
 * is first used.
 */
using System;

namespace TordaVex.Helpers
{
    public static class Random
    {
        private static System.Random rnd = new System.Random((int)DateTime.Now.Ticks);

        public static System.Windows.Media.Color Color
        {
            get
            {
                return System.Windows.Media.Color.FromArgb(255, GetRandomByte(), GetRandomByte(), GetRandomByte());
            }
        }

        private static byte GetRandomByte()
        {
            // The upper bound is exclusive, so each channel spans 0 to 255.
            return (byte)rnd.Next(0, 256);
        }
    }
}
