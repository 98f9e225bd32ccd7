/*
 * Contract for a selector whose chosen ItemViewMode can be both read and assigned.
 */
using TordaVex.Models;

namespace FormItems.Abstractions {
    public interface IViewModeSelector {
        ItemViewMode SelectedViewMode { get; set; }
    }
}
