/*
 * Aligns a selection of insertion rectangles on a canvas to a shared left, right, top or bottom
 * edge. Each method reads each item's current area through GetCurrentAreaInfo and picks the target
 * edge from those areas. It then writes only Canvas.Left or Canvas.Top on each item, so the other
 * axis keeps its value. An empty selection writes nothing.
 */
using DocScanFx_Form_Editor.UserControls;
using TordaVex.Models;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace TordaVex.Helpers
{
    public static class Align
    {
		public static void ToLeft(IEnumerable<InsertionRectangle> items)
		{
			// Starting at MaxValue lets the first X always replace it.
			var leftMost = double.MaxValue;
			IEnumerable<ItemAreaInfo> areasInfo = GetAreaInfos(items);

			foreach (ItemAreaInfo i in areasInfo)
				if (i.X < leftMost)
					leftMost = i.X;

			foreach (var i in items)
				i.SetValue(Canvas.LeftProperty, leftMost);
		}

		public static void ToRight(IEnumerable<InsertionRectangle> items)
		{
			// Both values start at zero, so if no item has an X above zero, rightMostX stays 0.
			var maxX = 0.0;
			var rightMostX = 0.0;

			foreach (var i in items)
			{
				var iInfo = i.GetCurrentAreaInfo();
				// The right edge comes from the item with the greatest X. For example, X=100 with
				// width 20 and X=90 with width 50 give 120.
				if (iInfo.X > maxX)
				{
					maxX = iInfo.X;

					rightMostX = iInfo.X + iInfo.Width;
				}
			}

			foreach (var i in items)
			{
				// Each item is shifted so its own right edge meets rightMostX; a width of 30
				// against 120 gives a left of 90.
				double x = rightMostX - i.AreaWidth;
				i.SetValue(Canvas.LeftProperty, x);
			}
		}

		public static void ToTop(IEnumerable<InsertionRectangle> items)
		{
			var topMostY = double.MaxValue;

			var areasInfo = GetAreaInfos(items);

			foreach (var i in areasInfo)
				if (i.Y < topMostY)
					topMostY = i.Y;

			foreach (var i in items)
				i.SetValue(Canvas.TopProperty, topMostY);
		}

		public static void ToBottom(IEnumerable<InsertionRectangle> items)
		{
			var maxBottom = 0.0;
			var bottomY = 0.0;

			var areasInfo = GetAreaInfos(items);

			foreach (var i in areasInfo)
			{
				// An item's bottom is Y plus its height, and the largest bottom wins. Each item is
				// then placed at that bottom minus its own height, so its bottom edge lands there.
				double y = i.Y + i.Height;
				if (y > maxBottom)
				{
					maxBottom = y;

					bottomY = y;
				}
			}

			foreach (var i in items)
				i.SetValue(Canvas.TopProperty, bottomY - i.GetCurrentAreaInfo().Height);
		}


		/// <summary>
		/// The projection is lazy, so each loop over the result calls GetCurrentAreaInfo again.
		/// </summary>
		private static IEnumerable<ItemAreaInfo> GetAreaInfos(IEnumerable<InsertionRectangle> items)
		{
			return items.Select(i => i.GetCurrentAreaInfo());
		}
	}
}
