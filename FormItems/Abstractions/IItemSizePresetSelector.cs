/*
 * Contract for a selector whose chosen ItemSizePreset can be both read and assigned.
 */
using TordaVex.Models;

namespace FormItems.Abstractions {
    public interface IItemSizePresetSelector {
        ItemSizePreset SelectedSizePreset { get; set; }
    }
}
