/*
 * Holds one process-wide Window reference that any code can read or replace.
 */
using System.Windows;

namespace FormItems.Helpers
{
    public static class WindowHelper
    {
        public static Window MainWindow { get; set; }
    }
}
