using DocScanFx_Form_Editor.UserControls;
using FormItems.Abstractions;
using TordaVex.FormItems;
using TordaVex.Helpers;
using TordaVex.UserControls;

namespace TordaVex.Models
{
    /// <summary>
    /// The size a preset gives an item: its width and, where the item has them, its font size,
    /// lines and input mode.
    /// </summary>
    public class SizePreset
    {
        public double Width { get; set; }
        public double? FontSize { get; set; }
        public int? Lines { get; set; }
        public TextInputMode? InputMode { get; set; }

        public static SizePreset Create(double width, double? fontSize = null, int? lines = null, TextInputMode? inputMode = null)
        {
            return new SizePreset { Width = width, FontSize = fontSize, Lines = lines, InputMode = inputMode };
        }

        /// <summary>
        /// The item's current size; check boxes keep only their width.
        /// </summary>
        public static SizePreset CreateFor(InsertionRectangle item)
        {
            var preset = Create(item.AreaWidth);
            if (!FormItemHelpers.IsTextBasedItem(item))
                return preset;

            preset.FontSize = item.FontSize;
            if (item.FormItem is MultiLineText multiLineText)
                preset.Lines = multiLineText.AvailableLines;
            if (item.FormItem is ITextInputMode textInput)
                preset.InputMode = textInput.InputMode;
            return preset;
        }
    }
}
