using System;

namespace MedicalDrawingApp.Controls.ScreenCapturer
{
    /// <summary>
    /// Keyboard events arguments
    /// </summary>
    public class KeyDownEventArgs : EventArgs
    {
        /// <summary>
        /// The pressed key code
        /// </summary>
        public int Code { get; }

        /// <summary>
        /// Creates a new instance of <see cref="KeyDownEventArgs"/>
        /// </summary>
        public KeyDownEventArgs(int keyCode)
        {
            // Holds the virtual-key code taken from the hook's wParam.
            Code = keyCode;
        }
    }
}
