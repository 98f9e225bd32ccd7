using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using DocScanFx_Form_Editor.UserControls;
using TordaVex.FormItems;
using TordaVex.Models;

namespace TordaVex.Helpers {
	/// <summary>
	/// A form item size preset store, stores a collection of sizes related to target item types.
	///
	/// As time passes the store will change managing only applying size presets
	/// to same target items. (Dropdowns, Text Boxes, etc)
	/// </summary>
	public static class SizePresetStore {
		/// <summary>
		/// Every target is pre-seeded, so lookups never throw KeyNotFoundException. A null value
		/// means nothing has been initialized or saved for that target.
		/// </summary>
		private static readonly Dictionary<SizePresetTarget, ItemPresetsContainer> containersDic = new Dictionary<SizePresetTarget, ItemPresetsContainer> {
			{SizePresetTarget.CheckBox, null },
			{ SizePresetTarget.Dropdown, null },
			{ SizePresetTarget.OneLineText, null },
			{ SizePresetTarget.MultiLineText, null }
		};

		/// <summary>
		/// Initializes the size presets
		/// </summary>
		/// <param name="initialPresets">The inital presets lot</param>
		public static void Initialize(Dictionary<SizePresetTarget, ItemPresetsContainer> initialPresets) {
			foreach (var kv in initialPresets) {
				// Listed targets are overwritten, possibly with null, and unlisted targets keep
				// their current container.
				containersDic[kv.Key] = kv.Value;
			}
		}

		/// <summary>
		/// Determines if a collection of <see cref="InsertionRectangle"/> has the same preset target
		/// </summary>
		/// <param name="items">The items to compare</param>
		public static bool HaveSamePresetTarget(params InsertionRectangle[] items) {
			// An empty set is reported as not sharing a target.
			if (items.Length == 0) {
				return false;
			}

			// Throws NotSupportedException if any item has a type without a preset target.
			SizePresetTarget sizePresetTarget = FormItemHelpers.GetPresetTarget(items.First().FormItemType);
			return items.All((InsertionRectangle item) => sizePresetTarget == FormItemHelpers.GetPresetTarget(item.FormItemType));
		}

		/// <summary>
		/// Save a new preset value for a given item type and item preset type
		/// </summary>
		/// <typeparam name="T">The size preset target form control type</typeparam>
		/// <param name="preset">The new preset value</param>
		/// <param name="type">The size preset type (small, medium, large)</param>
		public static void SaveFor<T>(SizePreset preset, ItemSizePreset type) where T : UserControl {
			SaveFor(typeof(T), preset, type);
		}

		/// <summary>
		/// Save a new preset value for a given item type and item preset type
		/// </summary>
		/// <param name="itemType">The size preset target form control type</param>
		/// <param name="preset">The new preset value</param>
		/// <param name="presetType">The size preset type (small, medium, large)</param>
		public static void SaveFor(Type itemType, SizePreset preset, ItemSizePreset presetType) {
			SizePresetTarget target = FormItemHelpers.GetPresetTarget(itemType);
			// The container is created on the first save for a target.
			if (containersDic[target] == null) {
				containersDic[target] = new ItemPresetsContainer();
			}

			// Save preset value by type
			containersDic[target][presetType] = preset;
		}

		/// <summary>
		/// Gets a preset collection for a given target
		/// </summary>
		/// <param name="target">The target</param>
		public static ItemPresetsContainer GetContainerFor(SizePresetTarget target) {
			return containersDic[target];
		}

		/// <summary>
		/// Get a value for a given form item type
		/// </summary>
		/// <typeparam name="T">The size preset target form control type</typeparam>
		/// <param name="presetType">The size preset type (small, medium, large)</param>
		public static SizePreset GetFor<T>(ItemSizePreset presetType) where T : UserControl {
			SizePresetTarget target = FormItemHelpers.GetPresetTarget(typeof(T));
			ItemPresetsContainer container = containersDic[target];
			// Returns null when no container exists for the target yet.
			return container?[presetType];
		}

		/// <summary>
		/// Get the default size preset
		/// </summary>
		/// <param name="formItemType">The form item type</param>
		/// <param name="newSizePreset">The new size preset type being requested</param>
		public static SizePreset GetDefaultFor(Type formItemType, ItemSizePreset newSizePreset) {
			// Dropdown defaults equal OneLineText defaults at every size. For example, Medium
			// multi-line text is Create(180, 15, 4), while a Medium checkbox is Create(80).
			SizePresetTarget target = FormItemHelpers.GetPresetTarget(formItemType);

			switch (newSizePreset) {
				case ItemSizePreset.Small:
					// Defaults for a small size
					switch (target) {
						case SizePresetTarget.OneLineText:
							return SizePreset.Create(120, 12);
						case SizePresetTarget.MultiLineText:
							return SizePreset.Create(120, 12, 2);
						case SizePresetTarget.CheckBox:
							return SizePreset.Create(40);
						case SizePresetTarget.Dropdown:
							return SizePreset.Create(120, 12);
					}
					// Reached only for a target with no case here, which ends in the exception
					// below.
					break;
				case ItemSizePreset.Medium:
					switch (target) {
						case SizePresetTarget.OneLineText:
							return SizePreset.Create(180, 15);
						case SizePresetTarget.MultiLineText:
							return SizePreset.Create(180, 15, 4);
						case SizePresetTarget.CheckBox:
							return SizePreset.Create(80);
						case SizePresetTarget.Dropdown:
							return SizePreset.Create(180, 15);
					}
					break;
				case ItemSizePreset.Large:
					switch (target) {
						case SizePresetTarget.OneLineText:
							return SizePreset.Create(220, 18);
						case SizePresetTarget.MultiLineText:
							return SizePreset.Create(220, 18, 8);
						case SizePresetTarget.CheckBox:
							return SizePreset.Create(120);
						case SizePresetTarget.Dropdown:
							return SizePreset.Create(220, 18);
					}
					break;
			}

			// Default
			throw new Exception();
		}
	}
}
