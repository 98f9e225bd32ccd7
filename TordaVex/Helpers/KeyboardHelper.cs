/*
 * Reports whether a WPF key value is one of the four arrow keys.
 */
using System.Windows.Input;

namespace TordaVex.Helpers
{
    public static class KeyboardHelper
    {
        public static bool IsArrowKey(Key key)
        {
            return key == Key.Right || key == Key.Left || key == Key.Up || key == Key.Down;
        }
    }
}
