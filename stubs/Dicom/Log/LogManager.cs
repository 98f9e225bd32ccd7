// Stand-in for fo-dicom's log managers (fo-dicom is not served by any registry here): the stand-in
// reports what it saves and encodes to the implementation that was set, if any.
using System;
using System.IO;

namespace Dicom.Log
{
    public abstract class LogManager
    {
        private static LogManager implementation;

        public static void SetImplementation(LogManager manager)
        {
            implementation = manager;
        }

        internal static void Info(string message)
        {
            implementation?.WriteLine($"{DateTime.Now:HH:mm:ss} Info {message}");
        }

        protected abstract void WriteLine(string line);
    }

    public class ConsoleLogManager : LogManager
    {
        public static readonly ConsoleLogManager Instance = new ConsoleLogManager();

        protected override void WriteLine(string line) => Console.WriteLine(line);
    }

    /// <summary>Flushes each line, so the log is complete whenever the program stops.</summary>
    public class TextWriterLogManager : LogManager
    {
        private readonly TextWriter writer;

        public TextWriterLogManager(TextWriter writer)
        {
            this.writer = writer;
        }

        protected override void WriteLine(string line)
        {
            writer.WriteLine(line);
            writer.Flush();
        }
    }
}
