/*
 * Stores the raw string values of the supported command-line flags, with each setting reachable
 * through a long and a short key, except the multiplier, which has only one. Program first filters
 * keys with IsSupportedArgKey, then stores them with Add. It reads them back through the read-only
 * properties, which return null for any flag that was never given. No value is checked or
 * converted here; that is left to the caller.
 */
namespace PdfToImagesConverter.Services
{
    public class CliArgsContainer
    {
        /// <summary>
        /// The key strings are public so that the help text can print the exact flags this class
        /// matches.
        /// </summary>
        public readonly string sourceFileArgKey = "-source";
        public readonly string sourceFileArgKeyAbbrv = "-src";
        public readonly string destinationFolderArgKey = "-destination";
        public readonly string destinationFolderArgKeyAbbrv = "-dst";
        public readonly string baseNameArgKey = "-base_name";
        public readonly string baseNameArgKeyAbbrv = "-name";
        public readonly string outputExtensionArgKey = "-extension";
        public readonly string outputExtensionArgKeyAbbrv = "-ext";
        public readonly string sizeMultiplierArgKey = "-mlp";

        /// <summary>
        /// Each setting stays null until Add sets it, so null means "not supplied" to the checks in
        /// Program.
        /// </summary>
        private string sourceFilePath = null;
        private string destinationFolderPath = null;
        private string baseName = null;
        private string extension = null;
        private string sizeMultiplier = null;

        public string PdfFilePath
        {
            get
            {
                return sourceFilePath;
            }
        }
        public string DestinationFolderPath
        {
            get
            {
                return destinationFolderPath;
            }
        }
        public string BaseName
        {
            get
            {
                return baseName;
            }
        }
        public string OutputImageExtension
        {
            get
            {
                return extension;
            }
        }
        public string OutputSizeMultiplier
        {
            get
            {
                return sizeMultiplier;
            }
        }

        /// <summary>
        /// Maps either form of a key to the same field, so "-src a.pdf -source b.pdf" leaves b.pdf.
        /// A later call always overwrites an earlier one, a null value is stored as is, and an
        /// unrecognised key is ignored without error.
        /// </summary>
        public void Add(string key, string value)
        {
            if (key == sourceFileArgKey ||
                key == sourceFileArgKeyAbbrv)
                sourceFilePath = value;

            else if (key == destinationFolderArgKey ||
                     key == destinationFolderArgKeyAbbrv)
                destinationFolderPath = value;

            else if (key == baseNameArgKey ||
                     key == baseNameArgKeyAbbrv)
                baseName = value;

            else if (key == outputExtensionArgKey ||
                     key == outputExtensionArgKeyAbbrv)
                extension = value;

            else if (key == sizeMultiplierArgKey)
                sizeMultiplier = value;

        }
        /// <summary>
        /// Must list exactly the keys that Add handles; a key missing here would be reported as
        /// unknown, and a key missing from Add would be silently dropped.
        /// </summary>
        public bool IsSupportedArgKey(string key)
        {
            return key == sourceFileArgKey ||
                   key == sourceFileArgKeyAbbrv ||
                   key == baseNameArgKey ||
                   key == baseNameArgKeyAbbrv ||
                   key == outputExtensionArgKey ||
                   key == outputExtensionArgKeyAbbrv ||
                   key == sizeMultiplierArgKey ||
                   key == destinationFolderArgKey ||
                   key == destinationFolderArgKeyAbbrv;
        }
    }
}
