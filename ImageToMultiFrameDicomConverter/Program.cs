/*
 * Entry point that parses command-line arguments as name=value pairs, optionally launches a
 * debugger, and then runs the converter. An out-of-memory failure prints recovery hints, and any
 * other exception prints its message, so errors reach the user as text.
 */
using ImageToMultiFrameDicomConverter.Core.Models;
using ImageToMultiFrameDicomConverter.Core.Services;
using ImageToMultiFrameDicomConverter.Models;
using System;
using System.Diagnostics;

namespace ImageToMultiFrameDicomConverter
{
    class Program
    {
        static void Main(string[] args)
        {
            var argsContainer = new ArgumentsContainer<ConverterArgument>(args, true, KeyValueSeperator.Equal);

            var launchDebugger = argsContainer.GetBoolValue(ConverterArgument.DebugEnabled);

            // A null result counts as false.
            if (launchDebugger ?? false)
            {
                Debugger.Launch();
            }

            var app = new CommandLineApplication(argsContainer);
            try
            {
                app.Run();
            }
            catch (OutOfMemoryException)
            {
                // These hints follow GetBufferingSpace: a margin of 0 lies outside (0, 1] and
                // forces disk buffering, and a 32-bit process caps usable RAM at 1 GiB.
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("Fatal Error: Program ran out of memory");
                Console.WriteLine();
                Console.ForegroundColor = ConsoleColor.Yellow;
                Console.WriteLine("Here is what you can do:");
                Console.WriteLine();
                Console.WriteLine("1- If you have a 64-bit system, make sure you are running the 64-bit build of the program");
                Console.WriteLine("2- Pass -SafetyMargin=0 to offload the buffering onto the Hard Drive");
                Console.WriteLine();
                Console.ResetColor();
                Console.WriteLine("Application is existing");
            }
            catch (Exception ex) 
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.BackgroundColor = ConsoleColor.Black;
                Console.WriteLine("Fatal Error: " + ex.Message);
                Console.WriteLine("Application is existing");
            }
        }
    }
}
