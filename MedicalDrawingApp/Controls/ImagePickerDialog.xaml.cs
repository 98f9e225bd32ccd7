/*
 * Defines the entries of an image picker list and a modal dialog whose outcome is an image file
 * from a directory, an imported file or a cropped screen capture. ShowDialog uses PickDirectory,
 * EnableScreenCapture and AllowImageBrowse to decide whether to open the list window or go
 * straight to import or capture. Each handler records ResultType together with SelectedFilePath or
 * ScreenCapture, then closes the window. The caller reads these properties after ShowDialog
 * returns.
 */
using MedicalDrawingApp.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using WF = System.Windows.Forms;

namespace MedicalDrawingApp.Controls
{
    public class ImagePickerFileItem : IImagePickerItem
    {
        public string FilePath { get; }
        public string FileName { get; }

        public ImagePickerFileItem(string filePath)
        {
            FilePath = filePath;
            // Derived from the full path, e.g. "C:\imgs\a.png" gives "a.png".
            FileName = Path.GetFileName(filePath);
        }
    }

    /// <summary>
    /// Marker entry with no data; handlers tell list entries apart only by their type.
    /// </summary>
    public class ImagePickerImportItem : IImagePickerItem { }

    public class ImagePickerScreenshotItem : IImagePickerItem { }

    /// <summary>
    /// Picks a file from directory or takes a screen capture or imports an image file.
    /// </summary>
    public partial class ImagePickerDialog : Window
    {
        /// <summary>
        /// Null means nothing was picked; ImageFile goes with SelectedFilePath, ScreenCapture with
        /// the ScreenCapture bitmap.
        /// </summary>
        public PickerResultType? ResultType { get; private set; }
        public string SelectedFilePath { get; private set; }
        public CroppedBitmap ScreenCapture { get; private set; }
        public List<IImagePickerItem> ImagePickerItems { get; private set; }

        public bool EnableScreenCapture { get; set; }
        public string AllowImageBrowse { get; set; }
        public string PickDirectory { get; }

        private ScreenCapturer.ScreenCapturer _screenCapturer;

        public ImagePickerDialog(string directory)
        {
            InitializeComponent();
            this.ImagePickerItems = new List<IImagePickerItem>();
            this.PickDirectory = directory;
            this._screenCapturer = new ScreenCapturer.ScreenCapturer();
        }

        public void ShowDialog()
        {
            // With no directory, a single enabled source skips the list window. With neither
            // capture nor browse enabled, no branch runs, nothing is shown and ResultType stays
            // null.
            if (string.IsNullOrEmpty(PickDirectory))
            {
                if (!EnableScreenCapture && !string.IsNullOrEmpty(AllowImageBrowse))
                {
                    //directory is empty but has import image so import
                    ImportImage();
                }
                else if (EnableScreenCapture && string.IsNullOrEmpty(AllowImageBrowse))
                {
                    //directory is empty no browse but do screen capture
                    OpenScreenCaptureUI();
                }
                else if (EnableScreenCapture && !string.IsNullOrEmpty(AllowImageBrowse))
                {
                    //empty directory
                    ImagePickerItems.Add(new ImagePickerImportItem());
                    ImagePickerItems.Add(new ImagePickerScreenshotItem());
                    filesListBox.ItemsSource = ImagePickerItems;
                    base.ShowDialog();
                }
            }
            else
            {
                //directory is not empty but has import image
                if (!String.IsNullOrEmpty(AllowImageBrowse))
                {
                    ImagePickerItems.Add(new ImagePickerImportItem());
                }

                //show screen capture section
                if (EnableScreenCapture)
                {
                    ImagePickerItems.Add(new ImagePickerScreenshotItem());
                }

                //check if directory exists
                if (Directory.Exists(PickDirectory))
                {
                    //add to list
                    List<ImagePickerFileItem> filteredFilePaths = Directory.GetFiles(PickDirectory)
                        .Where((f) => FileHelper.IsImageFile(f))
                        .Select((f) => new ImagePickerFileItem(f))
                        .ToList();
                    // Files accepted by FileHelper.IsImageFile follow the import and screenshot
                    // entries, in the order Directory.GetFiles returns them. A missing directory
                    // leaves only those entries.
                    foreach (ImagePickerFileItem itm in filteredFilePaths)
                    {
                        ImagePickerItems.Add(itm);
                    }
                }

                filesListBox.ItemsSource = ImagePickerItems;
                base.ShowDialog();
            }
        }

        /// <summary>
        /// Spins until the deadline passes, calling DoEvents on each pass so queued messages keep
        /// being processed; Wait(200) returns after about 200 ms.
        /// </summary>
        private void Wait(int millis)
        {
            DateTime time = DateTime.Now.AddMilliseconds(millis);
            while (DateTime.Now < time)
            {
                WF.Application.DoEvents();
            }
        }

        private void ListBoxItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only file entries react to a double-click: the path is recorded and the dialog
            // closes at once, without the OK button.
            IImagePickerItem pickerItem = (sender as ListBoxItem).DataContext as IImagePickerItem;
            if (pickerItem is ImagePickerFileItem fileItem)
            {
                ResultType = PickerResultType.ImageFile;
                SelectedFilePath = fileItem.FilePath;
                Close();
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Closes with whatever FilesListBox_SelectionChanged last recorded.
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // An earlier selection is dropped, so callers see that nothing was picked.
            ResultType = null;
            SelectedFilePath = null;
            Close();
        }

        private void FilesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first newly added item counts; choosing an import or screenshot entry
            // leaves okButton and any earlier result unchanged.
            if (e.AddedItems.Count == 0)
            {
                return;
            }
            var selectedItem = e.AddedItems[0];
            if (selectedItem is ImagePickerFileItem fileItem)
            {
                okButton.IsEnabled = true;
                ResultType = PickerResultType.ImageFile;
                SelectedFilePath = fileItem.FilePath;
            }
        }

        private void ImportButton_Click(object sender, RoutedEventArgs e)
        {
            ImportImage();
        }

        private void ImportImage()
        {
            string selectedFilePath;
            // When the helper reports success, the dialog closes and ResultType is set only for a
            // non-empty path. On failure the dialog stays as it is, so another source can be
            // chosen.
            bool success = FilePickerDialogHelper.OpenImagePickerDialog(AllowImageBrowse, out selectedFilePath);
            if (success)
            {
                SelectedFilePath = selectedFilePath;
                if(!string.IsNullOrEmpty(selectedFilePath))
                {
                    ResultType = PickerResultType.ImageFile;
                }
                Close();
            }
        }

        private void ScreenshotButton_Click(object sender, RoutedEventArgs e)
        {
            OpenScreenCaptureUI();
        }

        private void OpenScreenCaptureUI()
        {
            // Zero opacity makes this dialog and the main window invisible during the blocking
            // capture while both stay open. ShowAppWindows restores them whether or not a region
            // was chosen.
            this.HideAppWindows();
            bool validSelection = _screenCapturer.OpenBlockingScreenCaptureUI(out CroppedBitmap bitmap);
            if (validSelection)
            {
                ResultType = PickerResultType.ScreenCapture;
                this.ScreenCapture = bitmap;
                // A capture replaces any file picked earlier, so the path is cleared.
                this.SelectedFilePath = null;
                Close();
            }
            this.ShowAppWindows();
        }

        /// <summary>
        /// Repeats the tail of OpenScreenCaptureUI for a capture result passed in as arguments.
        /// </summary>
        private void OnScreenCapture(bool validSelection, CroppedBitmap bitmap)
        {
            if (validSelection)
            {
                ResultType = PickerResultType.ScreenCapture;
                this.ScreenCapture = bitmap;
                this.SelectedFilePath = null;
                Close();
            }
            this.ShowAppWindows();
        }

        private void HideAppWindows()
        {
            this.Opacity = 0;
            Application.Current.MainWindow.Opacity = 0;
        }

        private void ShowAppWindows()
        {
            this.Opacity = 1;
            Application.Current.MainWindow.Opacity = 1;
        }

        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // DragMove works only while the left button is down, hence the check.
                this.DragMove();
            }
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
