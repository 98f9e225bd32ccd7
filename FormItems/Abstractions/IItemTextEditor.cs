/*
 * Contract for an item text editor exposing its text, font family and input mode, and toggling its
 * input-mode control.
 */
using System.Windows.Media;
using TordaVex.UserControls;

namespace FormItems.Abstractions {
    public interface IItemTextEditor {
        string Text { get; set; }
        FontFamily SelectedFontFamily { get; set; }
        bool ShowInputModeControl { get; set; }
        TextInputMode SelectedInputMode { get; set; }
    }
}
