/*
 * Four item kinds: check box, dropdown, one-line and multi-line text.
 */
namespace TordaVex.Helpers
{
    public enum SizePresetTarget
    {
        CheckBox,
        Dropdown,
        OneLineText,
        MultiLineText
    }
}
