/*
 * Runs JpegToGrayScaleConverter on JPEG and PNG inputs made on the fly, then checks the grey image
 * it writes and how it refuses bad input or output. The output format follows the extension of -o,
 * and -i and -o may come in either order.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace Converters.Tests
{
    public class JpegToGrayScaleConverterTests
    {
        /// <summary>A colour photo: a bright yellow left half and a dark blue right half.</summary>
        static void WriteColourJpeg(string path)
        {
            // 40 x 20 with the split between the halves at x = 20.
            using (var image = new Bitmap(40, 20))
            using (var graphics = Graphics.FromImage(image))
            {
                graphics.FillRectangle(Brushes.Yellow, 0, 0, 20, 20);
                graphics.FillRectangle(Brushes.DarkBlue, 20, 0, 20, 20);
                image.Save(path, ImageFormat.Jpeg);
            }
        }

        [Fact]
        public void ColourJpegBecomesAGreyImageInTheOutputFormat()
        {
            var folder = ProgramRunner.NewFolder();
            var photo = Path.Combine(folder, "photo.jpg");
            WriteColourJpeg(photo);
            var output = Path.Combine(folder, "out", "gray.png");

            // -o comes before -i, and points into an out folder that does not exist yet, which the
            // program must create.
            ProgramRunner.Run("JpegToGrayScaleConverter", null, "-o", output, "-i", photo);

            using (var image = new Bitmap(output))
            {
                Assert.Equal(ImageFormat.Png, image.RawFormat);
                for (int x = 0; x < image.Width; x++)
                    for (int y = 0; y < image.Height; y++)
                    {
                        var pixel = image.GetPixel(x, y);
                        // Grey means equal channels at every pixel, JPEG artefacts in the input
                        // included.
                        Assert.True(pixel.R == pixel.G && pixel.G == pixel.B);
                    }
                // (5, 10) and (35, 10) sit well inside each half, away from the blurred edge at x
                // = 20; under the usual weights 0.299, 0.587, 0.114, yellow comes to about 226 and
                // dark blue to about 16, well over the 100 apart required.
                Assert.True(image.GetPixel(5, 10).R > image.GetPixel(35, 10).R + 100);
            }
        }

        [Fact]
        public void PngInputIsRefusedAndNothingIsWritten()
        {
            var folder = ProgramRunner.NewFolder();
            var input = Path.Combine(folder, "photo.png");
            new Bitmap(4, 4).Save(input, ImageFormat.Png);
            var output = Path.Combine(folder, "out", "gray.png");

            var text = ProgramRunner.Run("JpegToGrayScaleConverter", "\n", "-i", input, "-o", output);

            Assert.Contains("Only Jpeg files are allowed", text);
            // A refused input must not even lead to the output folder being made.
            Assert.False(Directory.Exists(Path.Combine(folder, "out")));
        }

        [Fact]
        public void OutputOfAnUnknownFormatIsReportedNotDone()
        {
            var folder = ProgramRunner.NewFolder();
            var photo = Path.Combine(folder, "photo.jpg");
            WriteColourJpeg(photo);

            // An extension with no matching image format must be reported, and the success message
            // must not follow.
            var text = ProgramRunner.Run("JpegToGrayScaleConverter", null, "-i", photo, "-o", Path.Combine(folder, "gray.xyz"));

            Assert.Contains("could not be saved", text);
            Assert.DoesNotContain("Done.", text);
        }
    }
}
