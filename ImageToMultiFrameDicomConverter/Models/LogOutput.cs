/*
 * Log destination chosen by the Log argument; None installs no logger.
 */
namespace ImageToMultiFrameDicomConverter.Models
{
    public enum LogOutput
    {
        None, Console, File
    }
}
