// Stand-in for the FreeImage .NET wrapper (FreeImageAPI, not served by any registry here): only
// the members that JpegToGrayScaleConverter calls, doing the work on System.Drawing.
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace FreeImageAPI
{
    /// <summary>Handle of an image held by FreeImage.</summary>
    public struct FIBITMAP
    {
        internal Bitmap Bitmap;
    }

    public static class FreeImage
    {
        private static readonly Dictionary<string, ImageFormat> formats = new Dictionary<string, ImageFormat>
        {
            { ".jpg", ImageFormat.Jpeg }, { ".jpeg", ImageFormat.Jpeg }, { ".png", ImageFormat.Png },
            { ".bmp", ImageFormat.Bmp }, { ".tif", ImageFormat.Tiff }, { ".tiff", ImageFormat.Tiff },
            { ".gif", ImageFormat.Gif },
        };

        public static FIBITMAP CreateFromBitmap(Bitmap bitmap)
        {
            return new FIBITMAP { Bitmap = new Bitmap(bitmap) };
        }

        /// <summary>An 8-bit image with a grey palette, each pixel the luminance of the source.</summary>
        public static FIBITMAP ConvertToGreyscale(FIBITMAP dib)
        {
            var source = dib.Bitmap;
            int width = source.Width, height = source.Height;
            var grey = new Bitmap(width, height, PixelFormat.Format8bppIndexed);
            var palette = grey.Palette;
            for (int i = 0; i < 256; i++)
                palette.Entries[i] = Color.FromArgb(i, i, i);
            grey.Palette = palette;

            var sourceData = source.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            var greyData = grey.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
            var sourceRow = new byte[sourceData.Stride];
            var greyRow = new byte[greyData.Stride];
            for (int y = 0; y < height; y++)
            {
                Marshal.Copy(sourceData.Scan0 + y * sourceData.Stride, sourceRow, 0, sourceRow.Length);
                for (int x = 0; x < width; x++)
                {
                    // BGRA in memory
                    int b = sourceRow[x * 4], g = sourceRow[x * 4 + 1], r = sourceRow[x * 4 + 2];
                    greyRow[x] = (byte)((r * 299 + g * 587 + b * 114 + 500) / 1000);
                }
                Marshal.Copy(greyRow, 0, greyData.Scan0 + y * greyData.Stride, greyRow.Length);
            }
            source.UnlockBits(sourceData);
            grey.UnlockBits(greyData);
            return new FIBITMAP { Bitmap = grey };
        }

        /// <summary>Saves in the format that the file's extension names; false for any other.</summary>
        public static bool SaveEx(FIBITMAP dib, string filename)
        {
            if (!formats.TryGetValue(Path.GetExtension(filename).ToLowerInvariant(), out var format))
                return false;
            // libgdiplus writes no indexed TIFF: that one is saved from a full-colour copy.
            var image = format == ImageFormat.Tiff ? new Bitmap(dib.Bitmap) : dib.Bitmap;
            image.Save(filename, format);
            return true;
        }
    }
}
