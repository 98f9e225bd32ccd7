/*
 * Contract for a properties window that hands out its editing controls, mixing the abstract
 * control interfaces with concrete TextBox and AutoSuggestTextBox types. It also exposes a flag
 * for enabling the lines control, plus the window's position, size and opacity.
 */
using System.Windows.Controls;
using TordaVex.UserControls;

namespace FormItems.Abstractions {
    public interface IPropertiesWindow {
        bool LinesControlEnabled { get; set; }
        IItemSizePresetSelector ItemSizePresetSelector { get; }
        IIntegerUpDownControl XControl { get; }
        IIntegerUpDownControl YControl { get; }
        IIntegerUpDownControl WidthControl { get; }
        AutoSuggestTextBox ItemNameTextBox { get; }
        TextBox ItemDescriptionTextBox { get; }
        TextBox ItemTipTextBox { get; }
        IHexCodeBox ItemDicomTagBox { get; }
        IViewModeSelector ViewModeSelector { get; }
        IItemTextEditor TextEditor { get; }
        IIntegerUpDownControl LineCountControl { get; }
        IIntegerUpDownControl FontSizeControl { get; }
        IDropDownOptionsDesigner DropDownOptionsDesigner { get; }

        /// <summary>
        /// Left and Top are settable while ActualWidth and ActualHeight are get-only, so callers
        /// can place the window but only read its size.
        /// </summary>
        double Left { get; set; }
        double Top { get; set; }
        double ActualWidth { get; }
        double ActualHeight { get; }

        double Opacity { get; set; }
        TextBox ItemDicomParametersTextBox { get; }
    }
}
