using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media.Imaging;

namespace MedicalDrawingApp.Controls.ScreenCapturer
{
    /// <summary>
    ///  Screen capture UI generator.
    ///  Creates screen captures based on provided monitors, passes controll and closes windows when capture is done.
    /// </summary>
    public class ScreenCapturer
    {
        private readonly KeyboardMonitor _keyboardMonitor;
        private const int ESC_KEY_CODE = 27;

        /// <summary>
        /// Ctor of <see cref="ScreenCapturer"/>
        /// </summary>
        public ScreenCapturer()
        {
            _keyboardMonitor = new KeyboardMonitor();
        }

        /// <summary>
        /// Generated screen capture UIs, asynchronous version
        /// </summary>
        public void OpenScreenCaptureInterface(Action<bool, CroppedBitmap> callback)
        {
            var windows = Screen.AllScreens.Select(screen => new ScreenCaptureWindow(screen)).ToList();
            windows.ForEach(window =>
            {
                window.SelectionChanged += (s, e) => {
                    windows.ForEach(wnd => wnd.Close());
                    // ValidSelection.Value throws if the window never set it.
                    callback.Invoke(window.ValidSelection.Value, window.SelectionBitmap);
                };
                window.Show();
            });
        }

        /// <summary>
        /// Opens capture UI, blocks thread execution until capture is done. 
        /// </summary>
        /// <param name="capture"></param>
        /// <returns>True if valid selection was made by the user, false if selection was cancellled by the user or technical error ocurred </returns>
        public bool OpenBlockingScreenCaptureUI(out CroppedBitmap capture)
        {
            var finished = false;
            var canceled = false;

            List<ScreenCaptureWindow> windows = Screen.AllScreens.Select(screen => new ScreenCaptureWindow(screen)).ToList();
            windows.ForEach(window =>
            {
                window.SelectionChanged += (s, e) => {
                    windows.ForEach(wnd => wnd.Close());
                    finished = true;
                };
                window.Show();
            });

            void Handler(object sender, KeyDownEventArgs args)
            {
                Debug.WriteLine($"Key = {args.Code}");
                if(args.Code == ESC_KEY_CODE)
                {
                    canceled = true;
                }
            }

            _keyboardMonitor.KeyDown += Handler;
            _keyboardMonitor.Start();

            // Spins the message loop on the calling thread until a selection or Escape arrives;
            // the CPU stays busy the whole time.
            while (!(finished | canceled))
            {
                System.Windows.Forms.Application.DoEvents();
            }

            _keyboardMonitor.KeyDown -= Handler;
            _keyboardMonitor.Stop();

            if (canceled)
            {
                // On cancel the windows are closed here, since no SelectionChanged handler ran.
                windows.ForEach(w => w.Close());
                capture = null;
                return false;
            }

            // Only a window whose selection was marked valid counts; otherwise false is returned
            // with a null capture.
            var wnd = windows.FirstOrDefault(w => w.ValidSelection.HasValue && w.ValidSelection.Value);
            if(wnd == null)
            {
                capture = null;
                return false;
            }

            capture = wnd.SelectionBitmap;
            return true;
        }
    }
}
