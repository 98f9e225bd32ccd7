/*
 * Keeps the list in step with each InsertionRectangle's IsSelected flag and raises
 * SelectionChanged after every add, remove or clear.
 */
using DocScanFx_Form_Editor.UserControls;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TordaVex.Models
{
    /// <summary>
    /// Derived from <see cref="List{T}"/>,
    /// this class allows subscription to the <see cref="SelectionChanged"/> event.
    /// </summary>

    public class SelectedItemsList : List<DocScanFx_Form_Editor.UserControls.InsertionRectangle>
    {
        public event EventHandler SelectionChanged;

        public new void Add(InsertionRectangle rect)
        {
            // An already-selected rectangle is skipped, so no duplicate entry and no event.
            if (rect.IsSelected) return;
            rect.IsSelected = true;
            base.Add(rect);
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        public new void AddRange(IEnumerable<InsertionRectangle> items)
        {
            // Adding two unselected items raises the event three times: once per Add, then once
            // more.
            foreach (var item in items) { Add(item); }
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        public new void Remove(InsertionRectangle rect)
        {
            // This runs even when rect is not in the list.
            rect.IsSelected = false;
            base.Remove(rect);
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        public new void Clear()
        {
            // Flags are reset before emptying, while the rectangles are still reachable.
            foreach (var rect in this) { rect.IsSelected = false; }
            base.Clear();
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
