using System.IO;
using System.Windows.Forms;

namespace MedicalDrawingApp.Helpers
{
    internal class FilePickerDialogHelper
    {
        /// This method opens an image dialog for the staff to select an image.
        /// If the starting directory does not exist, the dialog opens at "This PC".
        public static bool OpenImagePickerDialog(string startingPath, out string selectedFilePath)
        {
            // This shell folder path opens the dialog at "This PC" when the starting folder does
            // not exist.
            if (!Directory.Exists(startingPath))
                startingPath = "::{20D04FE0-3AEA-1069-A2D8-08002B30309D}";

            using (OpenFileDialog openFileDialog = new OpenFileDialog())
            {
                // This filter includes gif, which FileHelper.IsImageFile does not accept.
                openFileDialog.Filter = "Image files|*.jpg;*.jpeg;*.png;*.gif";
                openFileDialog.InitialDirectory = startingPath;
                openFileDialog.Multiselect = false;

                // The file's existence is checked again after the dialog closes. selectedFilePath
                // is null whenever the result is false.
                if (openFileDialog.ShowDialog() == DialogResult.OK && File.Exists(openFileDialog.FileName))
                {
                    selectedFilePath = openFileDialog.FileName;
                    return true;
                }

                selectedFilePath = null;
                return false;
            }
        }
    }
}
