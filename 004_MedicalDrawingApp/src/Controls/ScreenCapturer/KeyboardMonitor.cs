using System;

namespace MedicalDrawingApp.Controls.ScreenCapturer
{
    /// <summary>
    /// This is a simple keyboard monitor implemented with winapi and P/Invoke
    /// </summary>
    internal class KeyboardMonitor
    {
        /// <summary>
        /// Kept in a field so the delegate passed to native code is not garbage-collected while the
        /// hook is installed.
        /// </summary>
        private HookProc hookProc;
        public event EventHandler<KeyDownEventArgs> KeyDown;
        IntPtr hhook = IntPtr.Zero;

        public KeyboardMonitor()
        {
            hookProc = new HookProc(this.KeyboardHookProc);
        }

        public IntPtr KeyboardHookProc(int code, IntPtr wParam, IntPtr lParam)
        {
            uint state = (uint)(int)lParam;

            // Bit 31 of lParam is the key-transition flag for WH_KEYBOARD; it is set on key
            // release, so KeyDown is raised when the key comes up.
            var state2 = (ulong)state & 0xFFFFFFFF80000000;
            bool isSet = state2 > 0;

            // A negative code must be passed on unprocessed, as the hook protocol requires.
            if (code < 0)
            {
                return NativeMethods.CallNextHookEx(hhook, code, wParam, lParam);
            }
            else
            {
                if (code == 0 & isSet)
                {
                    KeyDown?.Invoke(this, new KeyDownEventArgs((int)wParam));
                }
                return NativeMethods.CallNextHookEx(hhook, code, wParam, lParam);
            }
        }

        public void Start()
        {
            IntPtr hInstance = NativeMethods.LoadLibrary("User32");
            // Thread id 0 installs the hook for all threads on the desktop.
            hhook = NativeMethods.SetWindowsHookExA(2/*WH_KEYBOARD*/, this.hookProc, hInstance, 0);
        }

        public void Stop()
        {
            // hhook is not reset, so a later Stop calls unhook on a handle that was already
            // released.
            if (hhook != IntPtr.Zero)
            {
                NativeMethods.UnhookWindowsHookEx(hhook);
            }
        }
    }
}
