/*
 * Keeps a process-wide clipboard of designer items. Copy takes a snapshot of either one rectangle
 * or a set, and Paste or PasteCollection build new InsertionRectangle controls from that snapshot
 * on a given panel. The single-item slot and the list are exclusive, because each Copy clears the
 * other, and CollectionCopy tells callers which paste method will return something. Each snapshot
 * holds a clone of the form item plus size, font, preset and canvas position. LastAction and
 * LastPasteLocation record the latest operation for callers.
 */
using DocScanFx_Form_Editor.UserControls;
using TordaVex.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TordaVex.Helpers
{
    enum CloneAction
    {
        None, Copy, Paste
    }

    /// <summary>
    /// Helper class to clone IFormItems on the designer surface
    /// </summary>
    static class CloneHelper
    {
        /// <summary>
        /// Holds the snapshots of a multi-item copy; it is empty whenever the last copy was a
        /// single item.
        /// </summary>
        private static readonly List<CloneParameters> _itemsToCopy = new List<CloneParameters>();
        private static CloneParameters _itemToCopy;

        /// <summary>
        /// Returns the last clone action that took place
        /// </summary>
        public static CloneAction LastAction { get; private set; } = CloneAction.None;

        /// <summary>
        /// Indicates the last copy was a collection copy
        /// </summary>
        public static bool CollectionCopy { get; private set; }

        /// <summary>
        /// True when either the single slot or the list holds a snapshot.
        /// </summary>
        public static bool CanPaste => _itemToCopy != null || _itemsToCopy.Any();

        /// <summary>
        /// Indicates the last time a paste action was executed - where it was at
        /// </summary>
        public static Point LastPasteLocation { get; private set; }

        /// <summary>
        /// rects is enumerated several times, so a lazy sequence is evaluated again each time. An
        /// empty sequence keeps the previous copy, and a single rectangle goes to the single-item
        /// path, so CollectionCopy stays false for it.
        /// </summary>
        public static void Copy(IEnumerable<InsertionRectangle> rects)
        {
            if (!rects.Any())
                return;

            if (rects.Count() == 1)
            {
                Copy(rects.First());
                return;
            }

            _itemToCopy = null;
            _itemsToCopy.Clear();

            foreach (InsertionRectangle rect in rects)
                _itemsToCopy.Add(Clone(rect));

            CollectionCopy = true;
            LastAction = CloneAction.Copy;
        }

        public static void Copy(InsertionRectangle item)
        {
            _itemsToCopy.Clear();
            _itemToCopy = Clone(item);
            CollectionCopy = false;
            LastAction = CloneAction.Copy;
        }

        /// <summary>
        /// Reads only the single-item slot, so after a collection copy this returns null and leaves
        /// LastPasteLocation unchanged.
        /// </summary>
        public static InsertionRectangle Paste(Panel parentPanel, Point at)
        {
            if (_itemToCopy == null)
                return null;

            LastPasteLocation = at;

            return PasteInternal(parentPanel, at, _itemToCopy);
        }

        private static InsertionRectangle PasteInternal(Panel parentPanel, Point at, CloneParameters cloneParams)
        {
            LastAction = CloneAction.Paste;
            // The stored form item is cloned again on each paste rather than handed out directly.
            return new InsertionRectangle(at, parentPanel, cloneParams.FormItem.Clone())
            {
                AreaWidth = cloneParams.Width,
                FontSize = cloneParams.FontSize,
                FontFamily = cloneParams.FontFamily,
                SizePreset = cloneParams.Preset
            };
        }

        /// <summary>
        /// The result is lazy: rectangles are built, and LastAction is set to Paste, only when the
        /// caller enumerates it, and they are built again on each new enumeration.
        /// </summary>
        public static IEnumerable<InsertionRectangle> PasteCollection(Panel parentPanel, Point at)
        {
            if (_itemsToCopy.Count == 0)
                return Enumerable.Empty<InsertionRectangle>();

            LastPasteLocation = at;

            // we'll find the item which is most left (then top), and then calcualte the vector from there to the "at" point so that the relative positioning is retained
            CloneParameters itemToMoveBy = _itemsToCopy.OrderBy(x => x.OriginalPos.X).ThenBy(x => x.OriginalPos.Y).First();
            // Example: an anchor at (10,20) and at = (40,60) give a vector of length 50. An item
            // copied at (15,25) then lands near (45,65); the sum goes through cosine and sine, so
            // it may carry rounding error.
            Vector moveVector = MathHelper.GetVector(itemToMoveBy.OriginalPos, at);

            return _itemsToCopy.Select(cloneParams =>
            {
                var newPos = MathHelper.Move(cloneParams.OriginalPos, moveVector);

                return PasteInternal(parentPanel, newPos, cloneParams);
            });
        }

        /// <summary>
        /// The position is read from Canvas.Left and Canvas.Top, which are NaN when unset. The font
        /// family is rebuilt from its first family name.
        /// </summary>
        private static CloneParameters Clone(InsertionRectangle rect)
        {
            return new CloneParameters(rect.FormItem.Clone())
            {
                Width = rect.AreaWidth,
                Height = rect.AreaHeight,
                FontSize = rect.FontSize,
                Preset = rect.SizePreset,
                FontFamily = new FontFamily(rect.FontFamily.FamilyNames.First().Value),
                OriginalPos = new Point(Canvas.GetLeft(rect), Canvas.GetTop(rect))
            };
        }

    }

    /// <summary>
    /// Snapshot of one rectangle: FormItem is fixed at construction, and Clone fills the other
    /// values through its initializer.
    /// </summary>
    class CloneParameters
    {
        public Point OriginalPos { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double FontSize { get; set; }
        public FontFamily FontFamily { get; set; }
        public global::FormItems.Abstractions.IFormItem FormItem { get; }

        public ItemSizePreset Preset { get; set; }

        public CloneParameters(global::FormItems.Abstractions.IFormItem formItem)
        {
            FormItem = formItem;
        }
    }
}
