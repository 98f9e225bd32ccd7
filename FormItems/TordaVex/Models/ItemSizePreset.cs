/*
 * Size presets stored by name in Preset; Custom is the renderer's fallback.
 */
namespace TordaVex.Models
{
    public enum ItemSizePreset
    {
        Custom,
        Small,
        Medium,
        Large
    }
}
