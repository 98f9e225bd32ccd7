/*
 * Event data for a check-state change, holding the new, read-only checked state.
 */
using System;

namespace FormItems.Models
{
    public class CheckChangedEventArgs : EventArgs
    {
        public bool NewState { get; }

        public CheckChangedEventArgs(bool newState)
        {
            NewState = newState;
        }
    }
}
