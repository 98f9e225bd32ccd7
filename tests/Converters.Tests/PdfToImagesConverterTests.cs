/*
 * Renders a hand-built two-page PDF with PdfToImagesConverter and checks each page image's size
 * and a few pixels, and checks that a missing source gives an error before any output is made.
 * Rendering goes through the PdfiumViewer stub, which gives page sizes in points, and output
 * pixels come out as points times the -mlp multiplier.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using Xunit;

namespace Converters.Tests
{
    public class PdfToImagesConverterTests
    {
        /// <summary>
        /// Two pages: 200 x 100 points with a black box from (20,20) to (80,60), and an empty
        /// 120 x 160 one.
        /// </summary>
        static void WriteTwoPagePdf(string path)
        {
            // PDF y runs upward from the page bottom, so this black rectangle at x 20, y 20, 60
            // wide and 40 high sits 40 to 80 points from the top of the 100-point page.
            const string box = "0 0 0 rg 20 20 60 40 re f";
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R 5 0 R] /Count 2 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 200 100] /Contents 4 0 R >>",
                "<< /Length " + box.Length + " >>\nstream\n" + box + "\nendstream",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 120 160] /Contents 6 0 R >>",
                "<< /Length 0 >>\nstream\n\nendstream",
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                // Offsets count characters, which equal bytes because the file is pure ASCII; each
                // one marks where "n 0 obj" begins.
                offsets.Add(pdf.Length);
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            int xref = pdf.Length;
            // Every xref entry must be exactly 20 bytes: a 10-digit offset, a 5-digit generation,
            // the type, and a space before the newline; entry 0 heads the free list.
            pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
            foreach (var offset in offsets) pdf.Append($"{offset:0000000000} 00000 n \n");
            // startxref gives the offset of the xref keyword, taken just before it was appended.
            pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            File.WriteAllText(path, pdf.ToString(), Encoding.ASCII);
        }

        [Fact]
        public void EachPageIsRenderedAtTheMultipliedSize()
        {
            var folder = ProgramRunner.NewFolder();
            var pdf = Path.Combine(folder, "f.pdf");
            WriteTwoPagePdf(pdf);
            var outFolder = Path.Combine(folder, "out");

            // -name p with -ext jpg yields p001.jpg and p002.jpg, with pages numbered from 1 in
            // three digits.
            ProgramRunner.Run("PdfToImagesConverter", null, "-src", pdf, "-dst", outFolder, "-mlp", "1.5", "-ext", "jpg", "-name", "p");

            using (var first = new Bitmap(Path.Combine(outFolder, "p001.jpg")))
            using (var second = new Bitmap(Path.Combine(outFolder, "p002.jpg")))
            {
                // 200 x 100 points at 1.5 times gives 300 x 150 pixels; 120 x 160 gives 180 x 240.
                Assert.Equal(new Size(300, 150), first.Size);
                Assert.Equal(new Size(180, 240), second.Size);
                // the box spans x 30..120 and y 60..120 from the top at 1.5 times
                Assert.True(first.GetPixel(75, 90).GetBrightness() < 0.2f);
                // (250, 20) lies right of the box on the white page; both thresholds leave room
                // for JPEG softening.
                Assert.True(first.GetPixel(250, 20).GetBrightness() > 0.8f);
            }
        }

        [Fact]
        public void MissingSourceGivesItsErrorAndWritesNothing()
        {
            var folder = ProgramRunner.NewFolder();
            var outFolder = Path.Combine(folder, "out");

            var output = ProgramRunner.Run("PdfToImagesConverter", null, "-src", Path.Combine(folder, "none.pdf"), "-dst", outFolder);

            Assert.Contains("Could not find file", output);
            // The error must come before the destination folder is created.
            Assert.False(Directory.Exists(outFolder));
        }
    }
}
