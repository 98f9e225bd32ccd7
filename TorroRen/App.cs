/*
 * Handles any exception the WPF dispatcher reports as unhandled: it prints the message to the
 * console, writes the exception type, message and stack trace to log.txt, sets the process exit
 * code to the error value and shuts the application down.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using TorroRen.Models;

namespace TorroRen
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking it handled stops WPF's default crash handling, so the shutdown below runs
            // instead.
            e.Handled = true;
            Console.ForegroundColor = ConsoleColor.Red;
            Console.BackgroundColor = ConsoleColor.Black;
            Console.WriteLine("ERROR: " + e.Exception.Message);
            Console.WriteLine("See log file for more details");
            File.WriteAllLines("log.txt", new string[] { e.Exception.GetType().ToString(), e.Exception.Message, Environment.NewLine, "Stack Trace:", e.Exception.StackTrace });
            Environment.ExitCode = (int)AppExitCode.Error;
            Current.Shutdown();
        }
    }
}
