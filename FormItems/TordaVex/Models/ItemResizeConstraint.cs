/*
 * Four constraint values; None is first, so it is the default value.
 */
namespace TordaVex.Models
{
    public enum ItemResizeConstraint
    {
        None,
        NoHeightResize,
        AutoHeight,
        Square
    }
}
