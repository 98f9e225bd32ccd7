/*
 * Event data carrying the TextInputMode an item switched to; it is set in the constructor and
 * cannot change afterwards.
 */
using TordaVex.UserControls;
using System;

namespace FormItems.Abstractions
{

    public class TextInputModeChangedEventArgs : EventArgs
    {
        public TextInputModeChangedEventArgs(TextInputMode newInputMode)
        {
            this.NewInputMode = newInputMode;
        }

        public TextInputMode NewInputMode { get; }
    }
}
