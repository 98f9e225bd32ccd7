/*
 * View modes written by name in ViewMode and parsed back on load.
 */
namespace TordaVex.Models
{
    public enum ItemViewMode
    {
        None,
        ReadOnly,
        Required
    }
}
