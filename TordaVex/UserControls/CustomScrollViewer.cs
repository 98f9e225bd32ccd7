/*
 * Skips ScrollViewer's keyboard scrolling and leaves each key event unhandled to keep routing.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace TordaVex.UserControls
{
    public class CustomScrollViewer : ScrollViewer
    {
        protected override void OnKeyDown(KeyEventArgs e)
        {
            e.Handled = false;
        }
    }
}
