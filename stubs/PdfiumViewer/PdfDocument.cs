// Stand-in for the PdfiumViewer library (not served by any registry here): only the members that
// PdfToImagesConverter calls. It renders for real through pdfium's C API, from the native library
// of the package bblanchon.PDFium.Linux.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace PdfiumViewer
{
    public class PdfDocument : IDisposable
    {
        private const int BitmapFormatBgra = 4;
        private const int RenderAnnotations = 0x01;
        private const int RenderPrinting = 0x800;
        private static readonly object libraryLock = new object();
        private static bool libraryReady;

        private IntPtr document;

        /// <summary>Page sizes in points (1/72 inch).</summary>
        public IList<SizeF> PageSizes { get; }

        public int PageCount => PageSizes.Count;

        private PdfDocument(IntPtr document)
        {
            this.document = document;
            var sizes = new List<SizeF>();
            int count = FPDF_GetPageCount(document);
            for (int i = 0; i < count; i++)
            {
                FPDF_GetPageSizeByIndex(document, i, out double width, out double height);
                sizes.Add(new SizeF((float)width, (float)height));
            }
            PageSizes = sizes.AsReadOnly();
        }

        public static PdfDocument Load(string path)
        {
            lock (libraryLock)
            {
                if (!libraryReady)
                {
                    FPDF_InitLibrary();
                    libraryReady = true;
                }
            }
            // A file pdfium cannot open throws IOException here, carrying pdfium's error code,
            // where PdfiumViewer throws its own PdfException.
            var document = FPDF_LoadDocument(path, null);
            if (document == IntPtr.Zero)
                throw new IOException($"Could not load the PDF file {path} (pdfium error {FPDF_GetLastError()})");
            return new PdfDocument(document);
        }

        /// <summary>
        /// Renders the page on white, stretched to exactly width x height pixels; the dpi values
        /// only mark the image's resolution.
        /// </summary>
        public Image Render(int page, int width, int height, float dpiX, float dpiY, bool forPrinting)
        {
            var image = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            image.SetResolution(dpiX, dpiY);
            var data = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            var pageHandle = FPDF_LoadPage(document, page);
            try
            {
                if (pageHandle == IntPtr.Zero)
                    throw new ArgumentOutOfRangeException(nameof(page));
                var bitmap = FPDFBitmap_CreateEx(width, height, BitmapFormatBgra, data.Scan0, data.Stride);
                FPDFBitmap_FillRect(bitmap, 0, 0, width, height, 0xFFFFFFFF);
                FPDF_RenderPageBitmap(bitmap, pageHandle, 0, 0, width, height, 0, RenderAnnotations | (forPrinting ? RenderPrinting : 0));
                FPDFBitmap_Destroy(bitmap);
            }
            finally
            {
                if (pageHandle != IntPtr.Zero)
                    FPDF_ClosePage(pageHandle);
                image.UnlockBits(data);
            }
            return image;
        }

        public void Dispose()
        {
            if (document == IntPtr.Zero)
                return;
            FPDF_CloseDocument(document);
            document = IntPtr.Zero;
        }

        [DllImport("pdfium")]
        private static extern void FPDF_InitLibrary();

        [DllImport("pdfium", CharSet = CharSet.Ansi)]
        private static extern IntPtr FPDF_LoadDocument(string path, string password);

        [DllImport("pdfium")]
        private static extern uint FPDF_GetLastError();

        [DllImport("pdfium")]
        private static extern int FPDF_GetPageCount(IntPtr document);

        [DllImport("pdfium")]
        private static extern int FPDF_GetPageSizeByIndex(IntPtr document, int index, out double width, out double height);

        [DllImport("pdfium")]
        private static extern IntPtr FPDF_LoadPage(IntPtr document, int index);

        [DllImport("pdfium")]
        private static extern void FPDF_ClosePage(IntPtr page);

        [DllImport("pdfium")]
        private static extern void FPDF_CloseDocument(IntPtr document);

        [DllImport("pdfium")]
        private static extern IntPtr FPDFBitmap_CreateEx(int width, int height, int format, IntPtr buffer, int stride);

        [DllImport("pdfium")]
        private static extern void FPDFBitmap_FillRect(IntPtr bitmap, int left, int top, int width, int height, uint color);

        [DllImport("pdfium")]
        private static extern void FPDF_RenderPageBitmap(IntPtr bitmap, IntPtr page, int startX, int startY, int sizeX, int sizeY, int rotate, int flags);

        [DllImport("pdfium")]
        private static extern void FPDFBitmap_Destroy(IntPtr bitmap);
    }
}
