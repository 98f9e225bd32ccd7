/*
 * Converts each page of a TIFF file into a separate JPEG or PNG image in a destination folder.
 * Main reads the command line in key/value pairs into a CliArgsContainer, then runs checks in a
 * fixed order: source exists, source has a TIFF extension, output folder, output extension, base
 * name. Any failing check stops the program after printing a red message. The extension and
 * base-name checks fill the static outputExtension and outputBaseName fields, which Run and
 * ConvertTifFile read, so Run must only come after all checks pass.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using TiffToImageConverter.Services;


namespace TiffToImageConverter 
{
    class Program 
   {
        /// <summary>
        /// Shared by Main, the checks and PrintHelp; PrintHelp reads only its key names, so it
        /// works before any argument has been added.
        /// </summary>
        private static CliArgsContainer argsContainer = new CliArgsContainer();
        private readonly static string defaultOutputExtension = "jpg";
        /// <summary>
        /// Stays null until EnsureOutputFileExtension runs; output paths and the save format depend
        /// on it.
        /// </summary>
        private static string outputExtension;
        private readonly static string defaultFileBaseName = "image";
        private static string outputBaseName;

        static void Main(string[] args) 
        {
            // Help wins over every other argument: "-h" anywhere in the list prints help and
            // nothing is converted.
            if (args.Contains("-h") || args.Contains("-help") || args.Length == 0){
                PrintHelp();
                return;
            }

            // Tokens are read as pairs, so an unknown key also skips the token after it, which is
            // taken as its value.
            for(int i = 0; i < args.Length; i+= 2)
            {
                string key = args[i];
                // A trailing key with no value is stored as null, which later checks treat the
                // same as a missing argument.
                string value = i + 1 < args.Length ? args[i + 1] : null;

                if (!argsContainer.IsSupportedArgKey(key)){
                    WriteLine(args[i] +" is an unknown argument", ConsoleColor.Red);
                    continue;
                 } 

                argsContainer.Add(key, value);
                
            }

            // The order matters: the extension check relies on the path being non-null, which the
            // existence check ensures, and the output folder is created before the base name is
            // checked.
            if(!EnsureSourceFileExists()) return;
            if(!EnsureSourceFileSupported()) return;
            if(!EnsureOutputFolder()) return;
            EnsureOutputFileExtension();


            if(!EnsureOutputFileBaseName()) return;

            Run();
        }

        static bool EnsureSourceFileSupported(){
            // Matching ignores case and the leading dot, so "Scan.TIF" gives "tif" and passes.
            var inputFileExtension = Path.GetExtension(argsContainer.TiffFilePath).ToLower().TrimStart('.');
            var tiff = inputFileExtension == "tif" || inputFileExtension == "tiff";
            if(!tiff) WriteLine("The source file format is not supported", ConsoleColor.Red);

            return tiff;
        }

        static void Run() 
        {
            string tiffPath = argsContainer.TiffFilePath;
            string outPath = argsContainer.DestinationFolderPath;
           
            // Any exception from loading or saving is reported in red instead of ending the
            // program with an unhandled error.
            try 
            {
                ConvertTifFile(tiffPath, outPath);
            }
            catch( Exception e)
            {
                WriteLine("Fatal Error", ConsoleColor.Red);
                WriteLine(e.Message, ConsoleColor.Red);
            }
            
        }

        static void ConvertTifFile(string srcPath, string outPath)
        {
            var srcImage = Image.FromFile(srcPath);
            try
            {
                // Only the first frame dimension is used; for a multi-page TIFF its frame count is
                // the page count.
                var tifFrameDimension = new FrameDimension(srcImage.FrameDimensionsList[0]); 
                int frameCount = srcImage.GetFrameCount(tifFrameDimension);

                for(int i = 0; i < frameCount; i++)
                {
                    // Selecting a frame changes what Save writes, so each page has to be selected
                    // before it is saved.
                    srcImage.SelectActiveFrame(tifFrameDimension, i);
                    var destPath = GetFullOutPath(outPath, i);
                    // Any extension other than "png" saves as JPEG, matching the two values
                    // EnsureOutputFileExtension accepts.
                    srcImage.Save(destPath, outputExtension == "png" ? ImageFormat.Png : ImageFormat.Jpeg);

                    if(frameCount == 1) WriteLine("Converting single-page tif file...");
                    else WriteLine($"Page {i+1} Done");

                }

                WriteLine($"Finished, converted {frameCount} pages to {outputExtension} images", ConsoleColor.Green);
            }
            finally
            {
                // Also reached when a save throws, so the source file is closed either way.
                srcImage.Dispose();
            }
        }

        /// <summary>
        /// Page numbers are 1-based and padded to three digits: base "image", extension "jpg",
        /// frame index 11 gives "image012.jpg".
        /// </summary>
        static string GetFullOutPath(string outPath, int i){
            return Path.Combine( outPath, outputBaseName + (i+1).ToString("000") + "." + outputExtension);
        }

        static void PrintHelp()
        {
            Console.WriteLine("Command Line Arguments:");
            Console.WriteLine();

            Console.Write($"{argsContainer.sourceFileArgKey} or {argsContainer.sourceFileArgKeyAbbrv}: ");
            Console.WriteLine("To specify the source tif/tiff file path. [Required]");
            Console.WriteLine();

            Console.Write($"{argsContainer.destinationFolderArgKey} or {argsContainer.destinationFolderArgKeyAbbrv}: ");
            Console.WriteLine("To specify the destination folder containing the tif pages as images. [Required]");
            Console.WriteLine();

            Console.Write($"{argsContainer.outputExtensionArgKey} or {argsContainer.outputExtensionArgKeyAbbrv}: ");
            Console.WriteLine("To specify the extension of the output images, only png and jpg are supported. [Optional, default is " + defaultOutputExtension + "]");
            Console.WriteLine();

            Console.Write($"{argsContainer.baseNameArgKey} or {argsContainer.baseNameArgKeyAbbrv}: ");
            Console.WriteLine("To specify the base name of output images. [Optional, default is \"image\"]");
            Console.WriteLine();
        }
        /// <summary>
        /// Never fails for a missing name; it only returns false when a given name contains a
        /// rejected character.
        /// </summary>
        static bool EnsureOutputFileBaseName()
        {
            var inputOutputFileBaseName = argsContainer.BaseName;
            if(string.IsNullOrEmpty(inputOutputFileBaseName))
            {
                WriteLine("Warning: Output base name is not specified, the default is \"" + defaultFileBaseName + "\".", ConsoleColor.Yellow);
                outputBaseName = defaultFileBaseName;
                return true;
            }

            if(IsValidFileName(inputOutputFileBaseName))
            {
                outputBaseName = inputOutputFileBaseName;
                return true;
            }

            WriteLine("Fatal Error: Invalid base file name", ConsoleColor.Red);
            WriteLine("Base file name contains one or more invalid characters", ConsoleColor.Red);

            return false;
        }

        /// <summary>
        /// Checks only this fixed set of characters; every other string, including one of spaces,
        /// is accepted.
        /// </summary>
        static bool IsValidFileName(string baseName)
        {
            return
            !baseName.Contains('\\')
            && !baseName.Contains('/')
            && !baseName.Contains(':')
            && !baseName.Contains('*')
            && !baseName.Contains('?')
            && !baseName.Contains('"')
            && !baseName.Contains('\'')
            && !baseName.Contains('<')
            && !baseName.Contains('>')
            && !baseName.Contains('|');
        }

        static void EnsureOutputFileExtension()
        {
            // The comparison is exact, so "PNG" or "jpeg" falls through to the default and prints
            // the warning.
            if(argsContainer.OutputImageExtension == "png" || argsContainer.OutputImageExtension == "jpg"){
                outputExtension = argsContainer.OutputImageExtension;
                return; 
            }

            outputExtension = defaultOutputExtension;
            WriteLine("Warning: Output file extension is not specified, the default is " + outputExtension +".", ConsoleColor.Yellow);
        }

        static bool EnsureOutputFolder()
        {
            if(string.IsNullOrEmpty(argsContainer.DestinationFolderPath))
            {
                WriteLine("Fatal Error: A destination folder path was not supplied", ConsoleColor.Red);
                return false;
            } 

            try
            {
                // Creates any missing parent folders and succeeds when the folder already exists,
                // so an existing folder is reused.
                Directory.CreateDirectory(argsContainer.DestinationFolderPath);
                return true;
            }
            catch (Exception e)
            {
                WriteLine("Fatal Error: Could not create output folder at given path", ConsoleColor.Red);
                WriteLine("Inner Exception: " + e.Message, ConsoleColor.Red);
                return false;
            }

        }

        static bool EnsureSourceFileExists()
        {
            // A null or empty path makes File.Exists return false, so a missing source argument
            // ends up here too.
            if(File.Exists(argsContainer.TiffFilePath)) return true;

            WriteLine("Fatal Error: Could not find file at the give path", ConsoleColor.Red);
            Console.WriteLine("Path: " + argsContainer.TiffFilePath );
            return false;
        }

        static void WriteLine(string text)
        {
            Console.WriteLine(text);
            // Resetting after a plain line undoes any color left by earlier output.
            Console.ResetColor();
        }
        
        static void WriteLine(string text, ConsoleColor color)
        {
            Console.ForegroundColor = color;
            Console.WriteLine(text);
            Console.ResetColor();
        }
    }
}
