/*
 * Declares the user32 and kernel32 functions the screen capturer calls through P/Invoke: reading
 * the cursor position, installing, chaining and removing a keyboard hook, and looking up threads
 * and modules.
 */
using System;

namespace MedicalDrawingApp.Controls.ScreenCapturer
{
    /// <summary>
    /// Winapi wrapper
    /// </summary>
    class NativeMethods
    {

        /// <summary>
        /// Exposes GetCursorPos under another name; it fills POINT with the cursor's screen
        /// coordinates.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "GetCursorPos")]
        public static extern bool GetMousePosition(out POINT p);

        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        public static extern IntPtr LoadLibrary(string lpFileName);

        /// <summary>
        /// The delegate is marshaled as a function pointer, so the caller must keep it referenced
        /// for as long as the hook is installed.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("User32.dll")]
        public static extern IntPtr SetWindowsHookExA(int idHook,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.FunctionPtr)]HookProc lpfn,
            IntPtr hInstance, uint dwThreadId);

        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        public static extern uint GetCurrentThreadId();

        [System.Runtime.InteropServices.DllImport("User32.dll")]
        public static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        [System.Runtime.InteropServices.DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern IntPtr GetModuleHandle(string lpModuleName);

        /// <summary>
        /// Takes the hook handle that SetWindowsHookExA returned.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern bool UnhookWindowsHookEx(IntPtr hInstance);
    }
}
