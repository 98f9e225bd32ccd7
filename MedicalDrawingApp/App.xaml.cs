/*
 * Reports any exception that escapes on the UI dispatcher by showing its type in a message box,
 * then logging it.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using MedicalDrawingApp.Helpers;

namespace MedicalDrawingApp
{
    public partial class App : Application
    {
        private void Application_DispatcherUnhandledException(
            object sender,
            DispatcherUnhandledExceptionEventArgs e)
        {
            // The box is modal, so the log entry is written only after the user presses OK.
            MessageBox.Show(
                "Fatal error. Check the log file",
                e.Exception.GetType().ToString(),
                MessageBoxButton.OK,
                MessageBoxImage.Hand);
            Log.Exception(e.Exception);
        }
    }
}
