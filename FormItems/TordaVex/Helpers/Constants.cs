namespace TordaVex.Helpers
{
    /// <summary>
    /// The tags that name each kind of form item, as the insert menus carry them.
    /// </summary>
    public static class Constants
    {
        public const string TextOneLineTag = "TextBox";
        public const string TextMultiLineTag = "MultilineTextBox";
        public const string CheckedBoxTag = "CheckedBox";
        public const string UncheckedBoxTag = "UncheckedBox";
        public const string DropdownTag = "Dropdown";
        public const string ComboTag = "Combo";
    }
}
