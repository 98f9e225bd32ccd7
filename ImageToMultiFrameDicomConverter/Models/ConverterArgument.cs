/*
 * Keys for the command-line arguments that Program and CommandLineApplication read.
 */
namespace ImageToMultiFrameDicomConverter.Models
{
    public enum ConverterArgument
    {
        Input, Output, Verbosity, Split, TransferSyntaxUid, Tags, SafetyMargin, Log, 
        DebugEnabled
    }
}
