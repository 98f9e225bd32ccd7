using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DocScanFx_Form_Editor.UserControls;
using TordaVex.FormItems;
using TordaVex.Helpers;
using TordaVex.Models;
using FormItems.Abstractions;
using FormItems.Helpers;
using InsertionRectangle = DocScanFx_Form_Editor.UserControls.InsertionRectangle;

namespace TordaVex.Helpers {
	/// <summary>
	/// Various helper methods related to form item logic within the designer
	/// </summary>
	public static class FormItemHelpers {

		/// <summary>
		/// Keys must stay in step with GetAllFormItemTypes and GetPresetTarget. Dropdown and Combo
		/// have separate tags but share one size preset target.
		/// </summary>
		private static readonly Dictionary<string, Type> itemTypesTagsDictionary = new Dictionary<string, Type> {
			{ Constants.TextOneLineTag, typeof(OneLineText) },
			{ Constants.TextMultiLineTag, typeof(MultiLineText) },
			{ Constants.CheckedBoxTag, typeof(CheckedBox) },
			{ Constants.UncheckedBoxTag, typeof(UncheckedBox) },
			{ Constants.DropdownTag , typeof(Dropdown) },
			{ Constants.ComboTag , typeof(Combo) }
			
		};

		/// <summary>
		/// Gets the form item type associated with the given form item tag
		/// </summary>
		/// <param name="tag">Form item tag</param>
		public static Type GetFormItemType(string tag) {
			// An unknown tag throws KeyNotFoundException.
			return itemTypesTagsDictionary[tag];
		}

		/// <summary>
		/// Determines if a form item is a text based form item such as a dropdown or a single line/ multi line
		/// text box
		/// </summary>
		/// <param name="item">The item to test</param>
		/// <returns></returns>
		public static bool IsTextBasedItem(InsertionRectangle item) {
			// Everything except the two checkbox types counts as text based, including both
			// dropdown kinds and any unlisted type.
			return item.FormItemType != typeof(CheckedBox) && item.FormItemType != typeof(UncheckedBox);
		}

		/// <summary>
		/// Determines whether the given rectangle is of a dropdown type, editable or not
		/// </summary>
		/// <param name="item">The item to test</param>
		public static bool IsDropdownBasedItem(InsertionRectangle item) {
			return item.FormItemType == typeof(Combo) || item.FormItemType == typeof(Dropdown);
		}

		/// <summary>
		/// Gets a list of all the available size preset targets
		/// </summary>
		public static SizePresetTarget[] GetAllSizePresetTargets() {
			// Enum.GetValues returns the members sorted by underlying value.
			return (SizePresetTarget[])Enum.GetValues(typeof(SizePresetTarget));
		}

		/// <summary>
		/// Gets the size preset target associated with the given form item type
		/// </summary>
		/// <param name="itemType">The item type</param>
		/// <returns></returns>
		public static SizePresetTarget GetPresetTarget(Type itemType) {

			// Check Box item
			if (itemType == typeof(CheckedBox) || itemType == typeof(UncheckedBox))
				return SizePresetTarget.CheckBox;

			// Drop down item
			if (itemType == typeof(Dropdown) || itemType == typeof(TordaVex.FormItems.Combo))
				return SizePresetTarget.Dropdown;

			// One line text boxes
			if (itemType == typeof(OneLineText))
				return SizePresetTarget.OneLineText;

			// Multi line text boxes
			if (itemType == typeof(MultiLineText))
				return SizePresetTarget.MultiLineText;

			// Nothing, throw an invalid input exception
			throw new NotSupportedException($"This item type is not supported");
		}

		/// <summary>
		/// Gets all the available form item types for usage within the designer
		/// </summary>
		public static Type[] GetAllFormItemTypes() {
			// A new array is built on each call, so callers may change it without affecting
			// others.
			return new[] {
					typeof(OneLineText),
					typeof(MultiLineText),
					typeof(CheckedBox),
					typeof(UncheckedBox),
					typeof(Dropdown),
					typeof(Combo)
				};
		}
	}
}
