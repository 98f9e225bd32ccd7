using System;
using System.Runtime.InteropServices;

namespace MedicalDrawingApp.Controls.ScreenCapturer
{
    /// <summary>
    /// The hook procedure that SetWindowsHookEx calls.
    /// </summary>
    public delegate IntPtr HookProc(int code, IntPtr wParam, IntPtr lParam);

    /// <summary>
    /// A point in screen coordinates, as GetCursorPos fills it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int X;
        public int Y;
    }
}
