/*
 * Lists the two ways a command-line key can be separated from its value.
 */
namespace ImageToMultiFrameDicomConverter.Core.Models
{
    public enum KeyValueSeperator
    {
        Space, Equal
    }
}
