/*
 * Holds the values of the supported command-line options, each reachable under a long and a short
 * key. Main calls IsSupportedArgKey to filter tokens, then Add to store each value, and the checks
 * read the values back through the read-only properties. The public key fields also supply the
 * names PrintHelp prints.
 */
namespace TiffToImageConverter.Services 
{
    public class CliArgsContainer 
    {
        public string TiffFilePath => sourceFilePath;
        public string DestinationFolderPath => destinationFolderPath;
        public string BaseName => baseName;
        public string OutputImageExtension => extension;
        public string OutputSizeMultiplier => sizeMultiplier;
        
        public readonly string sourceFileArgKey = "-source";
        public readonly string sourceFileArgKeyAbbrv = "-src";
        public readonly string destinationFolderArgKey = "-destination";
        public readonly string destinationFolderArgKeyAbbrv = "-dst";
        public readonly string baseNameArgKey = "-base_name";
        public readonly string baseNameArgKeyAbbrv = "-name";
        public readonly string outputExtensionArgKey = "-extension";
        public readonly string outputExtensionArgKeyAbbrv = "-ext";


        string sourceFilePath = null;
        string destinationFolderPath = null;
        string baseName = null;
        string extension = null;
        string sizeMultiplier = null;

        /// <summary>
        /// Long and short keys write the same field, so when an option appears more than once,
        /// under either key, the last value wins. Unknown keys are silently ignored here.
        /// </summary>
        public void Add(string key, string value)
        {
            if(key == sourceFileArgKey || key == sourceFileArgKeyAbbrv) 
                sourceFilePath = value;
            else if( key == destinationFolderArgKey || key == destinationFolderArgKeyAbbrv ) 
                destinationFolderPath = value;
            else if( key == baseNameArgKey || key == baseNameArgKeyAbbrv ) 
                baseName = value;
            else if( key == outputExtensionArgKey || key == outputExtensionArgKeyAbbrv ) 
                extension = value;
        }

        /// <summary>
        /// Comparison is exact and case-sensitive, so "-SRC" is not recognized.
        /// </summary>
        public bool IsSupportedArgKey(string key){
            return key == sourceFileArgKey
                || key == sourceFileArgKeyAbbrv
                || key == baseNameArgKey
                || key == baseNameArgKeyAbbrv
                || key == outputExtensionArgKey
                || key == outputExtensionArgKeyAbbrv
                || key == destinationFolderArgKey
                || key == destinationFolderArgKeyAbbrv;
        }
    }
}
