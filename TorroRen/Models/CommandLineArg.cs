/*
 * Command-line keys; used as ArgumentsContainer's key type, they match by name, ignoring case.
 */
namespace TorroRen.Models
{
    public enum CommandLineArg
    {
        Input,
        Skip,
        Output,
        OutFileFormat,
        Settings,
        Image,
        FfmpegPath,
        ShowLogWindow,
        X,
        Y,
        DebugEnabled
    }
}
