/*
 * Contract for an editor of dropdown options: the editable option list, whether an input-mode
 * selector is shown, and the chosen input mode and font.
 */
using TordaVex.Models;
using TordaVex.UserControls;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace FormItems.Abstractions
{
    public interface IDropDownOptionsDesigner
    {
        ObservableCollection<DropdownOption> Options { get; set; }
        bool ShowInputModeControl { get; set; }
        TextInputMode SelectedInputMode { get; set; }
        FontFamily SelectedFontFamily { get; set; }
    }
}
