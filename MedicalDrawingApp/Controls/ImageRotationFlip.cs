namespace MedicalDrawingApp.Controls
{
    /// <summary>
    /// How a stamped image is turned from its neutral orientation; saved by name.
    /// </summary>
    public enum ImageRotationFlip
    {
        None,
        Right90,
        Left90,
        VerticalFlip
    }
}
