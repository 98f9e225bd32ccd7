using System;

namespace TordaVex.UserControls
{
    /// <summary>
    /// The input mode the user picked and the one it replaces.
    /// </summary>
    public class InputModeChangedArgs : EventArgs
    {
        public InputModeChangedArgs(TextInputMode selectedMode, TextInputMode prevMode)
        {
            SelectedMode = selectedMode;
            PrevMode = prevMode;
        }

        public TextInputMode SelectedMode { get; }

        public TextInputMode PrevMode { get; }
    }
}
