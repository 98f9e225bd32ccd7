/*
 * Turns each page of a PDF into a separate PNG or JPEG file, driven entirely by command-line
 * flags. Main reads the arguments in key/value pairs into a CliArgsContainer. A chain of Ensure*
 * checks then validates each setting in a fixed order, fills the static output fields or falls
 * back to defaults, and stops at the first fatal problem. Run then renders every page at the page
 * size scaled by the multiplier and saves it as a numbered file. The WriteLine helpers print
 * coloured status messages throughout.
 */
using System;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using PdfiumViewer;
using PdfToImagesConverter.Services;

namespace PdfToImagesConverter
{
    class Program
    {
        /// <summary>
        /// Holds the raw strings parsed from the arguments; Main fills it, and the help text and
        /// every Ensure* check read from it.
        /// </summary>
        private static CliArgsContainer argsContainer = new CliArgsContainer();

        private static readonly double defaultSizeMultiplier = 1d;
        private static readonly string defaultExtension = "png";
        private static readonly string defaultFileBaseName = "image";
        /// <summary>
        /// These three fields are set only by the Ensure* methods, so Run must not be called until
        /// all checks have passed.
        /// </summary>
        private static double outputSizeMultiplier;
        private static string outputExtension;
        private static string outputBaseName;

        static void Main(string[] args)
        {
            // The check looks at every token, so "-h" also triggers help when it sits in a value
            // position; with no arguments at all the help is printed too.
            if (args.Contains("-h") || 
                args.Contains("-help") || 
                args.Length == 0)
            {
                PrintHelp();
                return;
            }

            // Arguments are read as key/value pairs, so a flag and its value must always come as
            // two separate tokens.
            for (int i = 0; i < args.Length; i += 2)
            {
                var key = args[i];
                // A key in the last position has no partner and is stored with a null value.
                var value = i + 1 < args.Length ? args[i + 1] : null;

                if (!argsContainer.IsSupportedArgKey(key))
                {
                    WriteLine($"{args[i]} is an unknown argument", ConsoleColor.Red);
                    // The loop still steps by two here, so the token after an unknown key is
                    // skipped as its value; "-x foo -src a.pdf" ignores both "-x" and "foo".
                    continue;
                }

                // A repeated key overwrites the earlier value, so the last occurrence wins.
                argsContainer.Add(key, value);
            }

            // Ensuring that all args are valid
            if (!EnsureSourceFileExists())
                return;
            // The destination folder is created at this step, so it already exists even if the
            // base name or multiplier check below fails.
            if (!EnsureOutputFolder())
                return;

            // This step never stops the program; at worst it falls back to png.
            EnsureOutputFileExtension();

            if (!EnsureOutputFileBaseName())
                return;

            if (!EnsureSizeMultiplier())
                return;

            // Run all args are valid or fall back to defaults
            Run();
        }
        /// <summary>
        /// Loads the PDF, renders each page and saves it under the destination folder. Any
        /// exception is caught below, so Main never sees it.
        /// </summary>
        private static void Run()
        {
            var sourceFilePath = argsContainer.PdfFilePath;
            var destinationFolder = argsContainer.DestinationFolderPath;

            try
            {
                using (PdfDocument document = PdfDocument.Load(sourceFilePath))
                {
                    for (int i = 0; i < document.PageCount; i++)
                    {
                        SizeF size = document.PageSizes[i];

                        // The pixel size is the page size times the multiplier, truncated to int;
                        // a 612 by 792 page at 1.5 becomes 918 by 1188.
                        System.Drawing.Image image = document.Render(i, (int)(size.Width * outputSizeMultiplier), (int)(size.Height * outputSizeMultiplier), 1f, 1f, false);
        
                        // Page numbers are 1-based and zero-padded to three digits, so page 1 with
                        // the default settings becomes "image001.png"; page 1000 gets four digits.
                        var fileName = Path.Combine(destinationFolder, outputBaseName + $"{(i + 1):000}" + "." + outputExtension);
                        // Only "png" or "jpg" can reach here, so every value other than "png" is
                        // saved as JPEG.
                        image.Save(fileName, outputExtension == "png" ? ImageFormat.Png : ImageFormat.Jpeg);
                        image.Dispose();
                        WriteLine($"Page {i + 1} Done");
                    }
                    WriteLine($"Finished, converted {document.PageCount} pages to {outputExtension} images", ConsoleColor.Green);
                }
            }
            catch (Exception ex)
            {
                // An error ends the whole conversion at that page; files already written for
                // earlier pages stay on disk.
                WriteLine("Fatal Error", ConsoleColor.Red);
                WriteLine(ex.Message, ConsoleColor.Red);
            }
        }

        /// <summary>
        /// The flag names are read from the container, so the help text always matches the keys the
        /// parser accepts; the multiplier has only the one short form.
        /// </summary>
        private static void PrintHelp()
        {
            Console.WriteLine("Command Line Arguments:");
            Console.WriteLine();
            Console.Write(argsContainer.sourceFileArgKey + " or " + argsContainer.sourceFileArgKeyAbbrv + ": ");
            Console.WriteLine("To specify the source PDF file path. [Required]");
            Console.WriteLine();
            Console.Write(argsContainer.destinationFolderArgKey + " or " + argsContainer.destinationFolderArgKeyAbbrv + ": ");
            Console.WriteLine("To specify the destination folder containing the PDF pages as images. [Required]");
            Console.WriteLine();
            Console.Write(argsContainer.outputExtensionArgKey + " or " + argsContainer.outputExtensionArgKeyAbbrv + ": ");
            Console.WriteLine("To specify the extension of the output images, only png and jpg are supported. [Optional, default is png]");
            Console.WriteLine();
            Console.Write(argsContainer.sizeMultiplierArgKey + ": ");
            Console.WriteLine("To specify the multiplier of the ouput image size relative to the PDF page. [Optional, default is 1]");
            Console.WriteLine();
            Console.Write(argsContainer.baseNameArgKey + " or " + argsContainer.baseNameArgKeyAbbrv + ": ");
            Console.WriteLine("To specify the base name of output images. [Optional, default is \"image\"]");
            Console.WriteLine();
        }
        private static bool EnsureOutputFileBaseName()
        {
            var baseName = argsContainer.BaseName;

            // Both a missing value and an empty string choose the default name and count as
            // success.
            if (string.IsNullOrEmpty(baseName))
            {
                WriteLine("Warning: Output base name is not specified, the default is \"" + defaultFileBaseName + "\".", ConsoleColor.Yellow);
                outputBaseName = defaultFileBaseName;
                return true;
            }
            else
            {
                if (IsValidFileName(baseName))
                {
                    outputBaseName = baseName;
                    return true;
                }
                else
                {
                    WriteLine("Fatal Error: Invalid base file name", ConsoleColor.Red);
                    WriteLine("Base file name contains one or more invalid characters", ConsoleColor.Red);
                    return false;
                }
            }
        }
        /// <summary>
        /// Rejects a name that contains any of the listed path or wildcard characters, including
        /// the single quote; every other character is accepted.
        /// </summary>
        private static bool IsValidFileName(string baseName)
        {
            var containsIllegalCharacters = baseName.Contains('\\') ||
                                                baseName.Contains('/') ||
                                                baseName.Contains(':') ||
                                                baseName.Contains('*') ||
                                                baseName.Contains('?') ||
                                                baseName.Contains('\"') ||
                                                baseName.Contains('\'') ||
                                                baseName.Contains('<') ||
                                                baseName.Contains('>') ||
                                                baseName.Contains('|');

            return !containsIllegalCharacters;
        }
        private static bool EnsureSizeMultiplier()
        {
            var sizeMultiplier = argsContainer.OutputSizeMultiplier;

            // Only a missing value falls back to the default; an empty string reaches the parse
            // step and fails there.
            if (sizeMultiplier is null)
            {
                WriteLine($"Warning: Output size multiplier is not specified, the default is {defaultSizeMultiplier}.", ConsoleColor.Yellow);
                outputSizeMultiplier = defaultSizeMultiplier;
                return true;
            }

            try
            {
                // double.Parse uses the current culture, so the accepted decimal separator depends
                // on the machine settings.
                var multiplier = double.Parse(sizeMultiplier);

                // Zero and negative values are rejected because they would produce image sizes of
                // zero pixels or less.
                if (multiplier <= 0)
                {
                    WriteLine("Fatal Error: Size multiplier must be greater than 0", ConsoleColor.Red);
                    return false;
                }
                outputSizeMultiplier = multiplier;
                return true;
            }
            catch (Exception ex)
            {
                WriteLine("Fatal Error: Invalid input DPI", ConsoleColor.Red);
                WriteLine("Inner Exception:");
                WriteLine(ex.Message, ConsoleColor.Red);
                return false;
            }
        }
        private static void EnsureOutputFileExtension()
        {
            var extension = argsContainer.OutputImageExtension;
            // The match is exact and case-sensitive, so "PNG" or "jpeg" fall to the default branch
            // and print the same "not specified" warning.
            if (extension == "png" || extension == "jpg")
            {
                outputExtension = argsContainer.OutputImageExtension;
            }
            else
            {
                outputExtension = defaultExtension;
                WriteLine("Warning: Output file extension is not specified, the default is " + defaultExtension + ".", ConsoleColor.Yellow);
            }
        }
        private static bool EnsureOutputFolder()
        {
            // Both a missing flag and a flag given with no value end up here.
            if (string.IsNullOrEmpty(argsContainer.DestinationFolderPath))
            {
                WriteLine("Fatal Error: A destination folder path was not supplied", ConsoleColor.Red);
                return false;
            }

            try
            {
                // CreateDirectory also creates any missing parent folders, and succeeds without
                // change when the folder already exists.
                Directory.CreateDirectory(argsContainer.DestinationFolderPath);

                return true;
            }
            catch (Exception ex)
            {
                WriteLine("Fatal Error: Could not create output folder at given path", ConsoleColor.Red);
                WriteLine("Inner Exception: " + ex.Message, ConsoleColor.Red);
                return false;
            }
        }
        private static bool EnsureSourceFileExists()
        {
            // File.Exists returns false for a null path, so a missing -source flag also ends the
            // program here.
            if (File.Exists(argsContainer.PdfFilePath))
                return true;

            WriteLine("Fatal Error: Could not find file at the give path", ConsoleColor.Red);
            Console.WriteLine("Path: " + argsContainer.PdfFilePath);
            return false;
        }
        private static void WriteLine(string text)
        {
            Console.WriteLine(text);
            // The reset keeps a colour set earlier from carrying over into later output.
            Console.ResetColor();
        }
        private static void WriteLine(string text, ConsoleColor color)
        {
            // The colour applies only to this one line and is reset straight after it.
            Console.ForegroundColor = color;
            Console.WriteLine(text);
            Console.ResetColor();
        }
    }
}
