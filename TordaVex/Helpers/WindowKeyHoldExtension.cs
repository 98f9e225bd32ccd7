/*
 * Adds two window behaviours: closing on Escape, and fading the app's other windows while Left
 * Ctrl is held. The hold logic uses one static timer and two flags shared by every registered
 * window. A Left Ctrl press starts the half-second timer. Its tick marks the key as held and sets
 * every window except the main one to 0.1 opacity, and the next key release restores full opacity.
 * A release before the tick cancels the timer instead.
 */
using DocScanFx_Form_Editor.UserControls;
using TordaVex.Models;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace TordaVex.Helpers
{
    public static class WindowKeyHoldExtension
    {
        private static readonly DispatcherTimer controlHoldTimer;
        /// <summary>
        /// Stops auto-repeated KeyDown events from restarting the timer while Ctrl stays down.
        /// </summary>
        private static bool timerStarted = false;
        private static bool controlHeld = false;

        public static void CloseOnEscape(this Window window)
        {
            window.KeyDown += Wnd_KeyDown;
        }

        private static void Wnd_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                ((Window)sender).Close();
        }

        public static void RegisterForKeyHolding(this Window window)
        {
            window.KeyDown += Window_KeyDown;
            window.KeyUp += Window_KeyUp;
        }

        static WindowKeyHoldExtension()
        {
            controlHoldTimer = new DispatcherTimer()
            {
                Interval = TimeSpan.FromSeconds(0.5)
            };

            controlHoldTimer.Tick += ControlHoldTimer_Tick;
        }

        private static void ControlHoldTimer_Tick(object sender, EventArgs e)
        {

            controlHeld = true;
            // The timer is stopped so the fade runs once per hold.
            controlHoldTimer.Stop();

            var windows = Application.Current.Windows;

            foreach (Window w in windows)
            {
                if (w == Application.Current.MainWindow)
                    continue;

                w.Opacity = 0.1;
            }
        }

        private static void Window_KeyUp(object sender, KeyEventArgs e)
        {
            // Any key release, not only Ctrl, ends the hold or cancels the pending timer.
            if (!controlHeld)
            {
                timerStarted = false;
                controlHoldTimer.Stop();
                return;
            }

            var windows = Application.Current.Windows;

            foreach (Window w in windows)
            {
                if (w == Application.Current.MainWindow)
                    continue;

                w.Opacity = 1;
            }

            controlHeld = false;
            timerStarted = false;
        }

        private static void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (timerStarted)
                return;

            // Only Left Ctrl starts the hold; Right Ctrl does not.
            if (e.Key == Key.LeftCtrl)
            {
                controlHoldTimer.Start();
                timerStarted = true;
            }
        }
    }
}
