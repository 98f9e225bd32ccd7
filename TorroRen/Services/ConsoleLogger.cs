/*
 * Writes warnings and errors as prefixed lines in yellow or red on black, going through one shared
 * writer that restores the console's colours afterwards.
 */
using System;

namespace TorroRen.Services
{
    /// <summary>
    /// Reports to the program that started this one through the console.
    /// </summary>
    public class ConsoleLogger : ILogger
    {
        public void LogWarning(string warning)
        {
            Write("WARNING: " + warning, ConsoleColor.Yellow);
        }

        public void LogError(string error)
        {
            Write("ERROR: " + error, ConsoleColor.Red);
        }

        private static void Write(string line, ConsoleColor color)
        {
            Console.ForegroundColor = color;
            Console.BackgroundColor = ConsoleColor.Black;
            Console.WriteLine(line);
            // Without this reset, later console output would keep the last colours set.
            Console.ResetColor();
        }
    }
}
