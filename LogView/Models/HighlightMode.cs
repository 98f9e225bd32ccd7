/*
 * Declares the two highlight modes, Row and Font.
 */
namespace LogView.Models{
    public enum HighlightMode
    {
        Row,
        Font
    }
}
