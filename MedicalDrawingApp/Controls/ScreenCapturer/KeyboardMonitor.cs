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
            // Through long, as lParam is 64 bits wide in a 64-bit process and bit 31 is then no sign.
            uint state = (uint)(long)lParam;

            // Bit 31 of lParam is the key-transition flag for WH_KEYBOARD; it is set on key
            // release, so KeyDown is raised when the key comes up.
            var transitionBits = (ulong)state & 0xFFFFFFFF80000000;
            bool isSet = transitionBits > 0;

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
            // The hook watches this thread, which runs the capture windows; a hook for the whole
            // desktop would need its procedure in a native DLL.
            hhook = NativeMethods.SetWindowsHookExA(2/*WH_KEYBOARD*/, this.hookProc, IntPtr.Zero, NativeMethods.GetCurrentThreadId());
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
