/*
 * Contract for a text input holding a TextInputMode and text, and raising PreviewTextInput and
 * InputModeChanged events.
 */
using System.Windows;
using System.Windows.Input;
using TordaVex.UserControls;

namespace FormItems.Abstractions {
    public interface ITextInputMode
    {
        TextInputMode InputMode { get; set; }
        string Text { get; set; }
        event TextCompositionEventHandler PreviewTextInput;
        event RoutedEventHandler InputModeChanged;
    }
}
