/*
 * Shows an open dialog for one existing jpg, jpeg or png file and returns the chosen path, or null
 * when the dialog is not confirmed.
 */
using System.Windows.Forms;

namespace MedicalDrawingApp.Helpers
{
    public class ImageFilePicker
    {
        public string PickImage()
        {
            var ofd = new OpenFileDialog()
            {
                CheckFileExists = true,
                CheckPathExists = true,
                Multiselect = false,
                Filter = "Image Files|*.jpg;*.jpeg;*.png"
            };

            var answer = ofd.ShowDialog();

            if (answer == DialogResult.OK)
                return ofd.FileName;

            return null;
        }
    }
}
