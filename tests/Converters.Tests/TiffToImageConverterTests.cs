/*
 * Tests the TiffToImageConverter program through ProgramRunner. One test builds a three-page grey
 * TIFF, converts it, and checks the numbered output files, their width and their grey level. A
 * theory checks that a bad source produces an error message and no output folder.
 */
using System.Drawing;
using System.IO;
using Xunit;

namespace Converters.Tests
{
    public class TiffToImageConverterTests
    {
        static readonly byte[] PageGreys = { 30, 120, 220 };
        const int Width = 6, Height = 4;

        /// <summary>
        /// libgdiplus writes no multi-page TIFF, so this writes an uncompressed 8-bit grey one:
        /// the header, then each page's pixels followed by its IFD.
        /// </summary>
        static void WriteGreyTiff(string path)
        {
            // With Width 6 and Height 4, pixels is 24. ifdSize is 114: a 2-byte entry count, nine
            // 12-byte entries and a 4-byte next-IFD offset.
            const int pixels = Width * Height, ifdSize = 2 + 9 * 12 + 4;
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write(new[] { (byte)'I', (byte)'I' });
                writer.Write((short)42);
                // The first IFD offset is 8 + 24 = 32, just after the 8-byte header and page 0's
                // pixels.
                writer.Write(8 + pixels);
                for (int page = 0; page < PageGreys.Length; page++)
                {
                    // Each page takes pixels + ifdSize = 138 bytes after the header, so page 1's
                    // pixels start at 146.
                    int pixelsOffset = 8 + page * (pixels + ifdSize);
                    for (int i = 0; i < pixels; i++) writer.Write(PageGreys[page]);
                    // tag, type (3 short, 4 long), value: width, height, 8 bits, no compression,
                    // black is zero, strip offset, 1 sample, rows per strip, strip byte count
                    int[,] entries =
                    {
                        { 256, 3, Width }, { 257, 3, Height }, { 258, 3, 8 }, { 259, 3, 1 }, { 262, 3, 1 },
                        { 273, 4, pixelsOffset }, { 277, 3, 1 }, { 278, 3, Height }, { 279, 4, pixels },
                    };
                    writer.Write((short)entries.GetLength(0));
                    for (int e = 0; e < entries.GetLength(0); e++)
                    {
                        writer.Write((short)entries[e, 0]);
                        writer.Write((short)entries[e, 1]);
                        // The value is written as a full 4-byte little-endian int. For short-typed
                        // tags, the value therefore sits in the first two bytes of the field.
                        writer.Write(1);
                        writer.Write(entries[e, 2]);
                    }
                    bool last = page == PageGreys.Length - 1;
                    // This IFD ends at pixelsOffset + pixels + ifdSize, and the next page's pixels
                    // take another 24 bytes. For page 0 that gives 8 + 24 + 114 + 24 = 170. A zero
                    // ends the IFD chain.
                    writer.Write(last ? 0 : pixelsOffset + pixels + ifdSize + pixels);
                }
            }
        }

        [Fact]
        public void EachPageBecomesANumberedImageOfItsOwnPixels()
        {
            var folder = ProgramRunner.NewFolder();
            var tiff = Path.Combine(folder, "scan.tif");
            WriteGreyTiff(tiff);
            var outFolder = Path.Combine(folder, "out");

            ProgramRunner.Run("TiffToImageConverter", null, "-src", tiff, "-dst", outFolder, "-ext", "png", "-name", "page");

            for (int page = 0; page < PageGreys.Length; page++)
            {
                // The expected name is "page" plus two zeros plus the page number counted from 1.
                // This matches only while there are fewer than ten pages.
                var file = Path.Combine(outFolder, "page00" + (page + 1) + ".png");
                using (var image = new Bitmap(file))
                {
                    Assert.Equal(Width, image.Width);
                    // Every pixel of a grey page has R equal to that page's grey value.
                    Assert.Equal(PageGreys[page], image.GetPixel(2, 2).R);
                }
            }
            // Checks that the output holds exactly one file per page and nothing else.
            Assert.Equal(PageGreys.Length, Directory.GetFiles(outFolder).Length);
        }

        /// <summary>
        /// The first case writes real TIFF bytes under a .png name, so passing depends on the name
        /// alone. In both cases Main must print the error rather than let it escape, or Invoke
        /// would throw.
        /// </summary>
        [Theory]
        [InlineData("scan.png", true, "The source file format is not supported")]
        [InlineData("missing.tif", false, "Could not find file")]
        public void BadSourceGivesItsErrorAndWritesNothing(string name, bool create, string error)
        {
            var folder = ProgramRunner.NewFolder();
            var source = Path.Combine(folder, name);
            if (create) WriteGreyTiff(source);
            var outFolder = Path.Combine(folder, "out");

            var output = ProgramRunner.Run("TiffToImageConverter", null, "-src", source, "-dst", outFolder);

            Assert.Contains(error, output);
            // Neither failure may create the destination folder.
            Assert.False(Directory.Exists(outFolder));
        }
    }
}
