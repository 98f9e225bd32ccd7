/*
 * Shows modal error and yes/no message boxes owned by the main window, with IsOpen true only while
 * one of them is blocking on screen.
 */
using System.Windows;

namespace TorroRen.Helpers
{
    public static class Dialog
    {
        public static bool IsOpen { get; private set; } = false;

        public static void ShowError(string message, string caption = "Error")
        {
            IsOpen = true;
            MessageBox.Show(Application.Current.MainWindow, message, caption, MessageBoxButton.OK, MessageBoxImage.Error);
            IsOpen = false;
        }
        public static MessageBoxResult ShowYesNoPrompt(string prompt, string caption)
        {
            IsOpen = true;
            // The result is returned so callers can branch on MessageBoxResult.Yes or No.
            MessageBoxResult result = MessageBoxEx.Show(Application.Current.MainWindow, prompt, caption, MessageBoxButton.YesNo, MessageBoxImage.Question);
            IsOpen = false;
            return result;
        }
    }
}
