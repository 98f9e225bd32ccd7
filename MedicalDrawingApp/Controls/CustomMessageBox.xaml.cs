/*
 * Shows a modal confirmation window with a caller-supplied caption, message and button labels, and
 * reports which button closed it. Show builds the window and blocks on ShowDialog, then reads the
 * result that a click handler stored before closing.
 */
using System.Windows;

namespace MedicalDrawingApp.Controls
{
    public partial class CustomMessageBox : Window
    {
        /// <summary>
        /// Starts as Cancel, so a window closed any way other than the OK button reports Cancel.
        /// </summary>
        private MessageBoxResult _result = MessageBoxResult.Cancel;

        public CustomMessageBox()
        {
            InitializeComponent();
        }

        public static MessageBoxResult Show(string message, string caption, string okButtonText, string cancelButtonText)
        {
            CustomMessageBox msgBox = new CustomMessageBox
            {
                Title = caption
            };

            msgBox.messageTextBlock.Text = message;
            msgBox.okButton.Content = okButtonText;
            msgBox.cancelButton.Content = cancelButtonText;

            msgBox.ShowDialog();

            return msgBox._result;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            _result = MessageBoxResult.OK;
            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            _result = MessageBoxResult.Cancel;
            this.Close();
        }
    }
}
