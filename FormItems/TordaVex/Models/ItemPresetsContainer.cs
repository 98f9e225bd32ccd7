using System.Collections.Generic;

namespace TordaVex.Models
{
    /// <summary>
    /// The presets saved for one kind of item, one for each <see cref="ItemSizePreset"/>.
    /// </summary>
    public class ItemPresetsContainer
    {
        private readonly Dictionary<ItemSizePreset, SizePreset> presets = new Dictionary<ItemSizePreset, SizePreset>();

        /// <summary>
        /// Null when nothing is saved for that preset.
        /// </summary>
        public SizePreset this[ItemSizePreset preset]
        {
            get => presets.TryGetValue(preset, out var value) ? value : null;
            set => presets[preset] = value;
        }
    }
}
