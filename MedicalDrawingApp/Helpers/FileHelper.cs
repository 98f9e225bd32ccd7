/*
 * Treats a path as an image when its extension, lowercased and without the dot, is jpg, jpeg, png
 * or bmp; no extension gives false.
 */
using System.IO;

namespace MedicalDrawingApp.Helpers
{
    public static class FileHelper
    {
        public static bool IsImageFile(string filePath)
        {
            string extension = Path.GetExtension(filePath).Replace(".", string.Empty).ToLower();

            return extension == "jpg" || extension == "png" || extension == "jpeg" || extension == "bmp";
        }
    }
}
