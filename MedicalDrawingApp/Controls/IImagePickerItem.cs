namespace MedicalDrawingApp.Controls
{
    /// <summary>
    /// An entry of the image picker's list: a file, or the import or screenshot action.
    /// </summary>
    public interface IImagePickerItem
    {
    }

    /// <summary>
    /// What the image picker returned.
    /// </summary>
    public enum PickerResultType
    {
        ImageFile,
        ScreenCapture
    }
}
