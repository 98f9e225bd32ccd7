/*
 * Where frame pixel data is buffered before the file is saved.
 */
namespace ImageToMultiFrameDicomConverter.Models
{
    public enum BufferingSpace
    {
        RAM, Disk
    }
}
