/*
 * Converts a JPEG file into a grayscale image from the command line. Main checks the argument
 * count and either shows help or stores the two flag/value pairs in the shared static dictionary
 * before calling Run. Run reads both paths from that dictionary, checks that the input exists and
 * has a JPEG extension, and creates the output folder. It then loads the image with
 * System.Drawing, hands it to FreeImage for grayscale conversion and saves it. Help waits for
 * Enter before returning, but the error and success paths in Run do not.
 */
using System.Collections.Generic;

using FreeImageAPI;

namespace JpegToGrayScaleConverter
{
    class Program
    {
        /// <summary>
        /// Filled by Main before Run reads it. Flags other than -i and -o are stored but never
        /// looked up, so "-x a -o b" ends in Run's missing-path error.
        /// </summary>
        static Dictionary<string, string> argsDictionary = new Dictionary<string, string>();
        static readonly string inputFileArgName = "-i";
        static readonly string outputFileArgName = "-o";
        static readonly string helpArgName = "-h";

        static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Help();
            }
            else if(args.Length == 1 && args[0] == helpArgName)
            {
                Help();
            }
            else if (args.Length > 4)
            {
                ShowErrorMessage("too much arguments were provided");

                Help();
            }
            else if (args.Length < 4)
            {
                // A lone argument other than "-h", such as "-i", lands here because the help check
                // runs before the length checks.
                ShowErrorMessage("too few arguments were provided");

                Help();
            }
            else
            {
                // Arguments are taken as two flag/value pairs in either order. A repeated flag
                // such as "-i a -i b" keeps the last value, and Run reports the missing one.
                argsDictionary[args[0]] = args[1];
                argsDictionary[args[2]] = args[3];

                Run();
            }
        }

        static void Help()
        {
            WriteLine("Arguments:");
            WriteLine($"{inputFileArgName}: To specify the input image file path.");
            WriteLine($"{outputFileArgName}: To specify the output image file path.");

            Pause();
        }

        static void Run()
        {
            string inputFilePath;
            string outputFilePath;
            // Both flags must be present. If -i is missing, the || short-circuits and -o is never
            // looked up.
            if (!argsDictionary.TryGetValue(inputFileArgName, out inputFilePath) ||
                !argsDictionary.TryGetValue(outputFileArgName, out outputFilePath))
            {
                ShowErrorMessage("both input and output file paths must be provided");
                Help();
                return;
            }

            // EnsureFileExists prints its own message, so this return shows no help and does not
            // pause.
            if (!EnsureFileExists(inputFilePath)) return;
            EnsureOutputPath(outputFilePath);

            // Only the extension was checked, so a misnamed non-image file fails here while
            // decoding.
            var bitmap = new System.Drawing.Bitmap(inputFilePath);
            var converted = FreeImage.CreateFromBitmap(bitmap);
            var grayScaled = FreeImage.ConvertToGreyscale(converted);
            // On failure this prints the message and returns early, so "Done." appears only after
            // a successful save.
            if (!FreeImage.SaveEx(grayScaled, outputFilePath))
            {
                ShowErrorMessage("Output file could not be saved, its extension names no supported image format.");
                return;
            }

            WriteLine("Done.");
        }

        static bool EnsureFileExists(string filePath)
        {
            if (!System.IO.File.Exists(filePath))
            {
                ShowErrorMessage("Input file does not exist in the specified path");
                return false;
            }
            else
            {
                // Lowercasing lets ".JPG" and ".Jpeg" pass the comparison below.
                var fileExtension = System.IO.Path.GetExtension(filePath).ToLower();
                var isValidFormat = fileExtension == ".jpg" || fileExtension == ".jpeg";

                if (!isValidFormat)
                {
                    ShowErrorMessage("Input file format is not supported. Only Jpeg files are allowed.");
                    return false;
                }

                return true;
            }
        }

        static void EnsureOutputPath(string outFilePath)
        {
            // For "out/gray.png", file is "gray.png" and path is "out/". A bare "gray.png" gives
            // an empty path, which stands for the current folder.
            var file = System.IO.Path.GetFileName(outFilePath);
            // Only the trailing file name is cut off, so a folder whose name holds it stays whole.
            var path = outFilePath.Substring(0, outFilePath.Length - file.Length);

            if (path == string.Empty) return;

            // CreateDirectory also creates any missing parent folders, so "a/b/c.png" works when
            // "a" does not exist yet.
            if (!System.IO.Directory.Exists(path)) System.IO.Directory.CreateDirectory(path);
        }

        static void WriteLine(string line)
        {
            System.Console.WriteLine(line);
        }

        static void Pause()
        {
            // Blocks until a line is entered, which keeps the console window open after help is
            // shown.
            System.Console.ReadLine();
        }

        static void ShowErrorMessage(string error)
        {
            // The previous color is restored afterwards so later output is not left red.
            var currentColor = System.Console.ForegroundColor;
            System.Console.ForegroundColor = System.ConsoleColor.Red;
            System.Console.WriteLine(error);
            System.Console.ForegroundColor = currentColor;
        }
    }
}
