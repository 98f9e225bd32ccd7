/*
 * Shifts canvas items by a fixed offset: the batch overload applies the single-item overload to
 * each item, which reads the current Canvas.Left and Top and writes them back with the offsets
 * added.
 */
using DocScanFx_Form_Editor.UserControls;
using System.Collections.Generic;
using System.Windows.Controls;

namespace TordaVex.Helpers
{
    public static class Move
    {
        public static void By(IEnumerable<InsertionRectangle> itemsToMove, double xOffset, double yOffset)
        {
            foreach (var item in itemsToMove)
            {
                By(item, xOffset, yOffset);
            }
        }

        public static void By(InsertionRectangle item, double xOffset, double yOffset)
        {
            // Canvas.Left/Top default to NaN, so an unpositioned item stays NaN after the move.
            double x = (double)item.GetValue(Canvas.LeftProperty);
            double y = (double)item.GetValue(Canvas.TopProperty);

            // Offsets are added, so a negative offset moves left or up: Left 50 with xOffset -20
            // gives 30.
            item.SetValue(Canvas.LeftProperty, x + xOffset);
            item.SetValue(Canvas.TopProperty, y + yOffset);
        }
    }
}
