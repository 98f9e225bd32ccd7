using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using TordaVex.Models;
using FormItems.Abstractions;
using TordaVex.UserControls;

namespace TordaVex.Helpers {
	/// <summary>
	/// Contains extension methods 
	/// </summary>
	public static class Extensions {
		/// <summary>
		/// Alpha is dropped, so a half-transparent color with R=255, G=0, B=16 gives "#FF0010", the
		/// same as the opaque color.
		/// </summary>
		public static string ToHexCode(this Color c) {
			return string.Format("#{0:X2}{1:X2}{2:X2}", c.R, c.G, c.B);
		}

		public static string GetStringTag(this FrameworkElement element) {
			// A null Tag throws here rather than returning null.
			return element.Tag.ToString();
		}

		#region Input Mode

		/// <summary>
		/// Bubbles up from the element whose InputMode changed, so a parent container can react to
		/// any child's mode change.
		/// </summary>
		public static readonly RoutedEvent InputModeChangedEvent =
			EventManager.RegisterRoutedEvent(
				"InputModeChanged",
				RoutingStrategy.Bubble,
				typeof(RoutedEventHandler), // Handler type
				typeof(UIElement) // Owner type
			);

		/// <summary>
		/// The input mode attached property, to be used on textboxes and other kinds of user controls and the likes
		/// </summary>
		public static readonly DependencyProperty InputModeProperty =
			DependencyProperty.RegisterAttached(
				"InputMode",
				typeof(TextInputMode),
				typeof(UIElement),
				new PropertyMetadata(TextInputMode.AnyText, InputModeChangedCallback));

		/// <summary>
		/// Gets the value of the InputMode attached property for a given object
		/// </summary>
		/// <param name="obj">The object to get the property value from</param>
		/// <returns></returns>
		public static TextInputMode GetInputMode(DependencyObject obj) {
			return (TextInputMode)obj.GetValue(InputModeProperty);
		}

		/// <summary>
		/// Sets the value of the InputMode attached property for a given object
		/// </summary>
		/// <param name="obj">The object to set the property on</param>
		/// <param name="value">The new value of the property</param>
		public static void SetInputMode(DependencyObject obj, TextInputMode value) {
			obj.SetValue(InputModeProperty, value);
		}

		/// <summary>
		/// The callback that is executed when the InputMode attached dependency property is changed
		/// </summary>
		private static void InputModeChangedCallback(
			DependencyObject d,
			DependencyPropertyChangedEventArgs e) {

			// Handle old text
			ITextInputMode element = (ITextInputMode)d;
			// Removing before adding keeps exactly one handler attached, however many times the
			// mode changes.
			element.PreviewTextInput -= onPreviewTextInput;
			element.PreviewTextInput += onPreviewTextInput;
			// Text already present is checked against the new mode, and any text that no longer
			// fits is cleared.
			if (!isTextValidOnRule(element.Text, element.InputMode)) {
				// Ensure old text matches input mode, if not, empty out the old text
				element.Text = string.Empty;
			}

			// raise an input mode changed event to indicate any external / attached event handlers
			(d as UIElement).RaiseEvent(new RoutedEventArgs(InputModeChangedEvent));
		}

		/// <summary>
		/// Called when the text is changed to enforce a certain rule.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="args">The arguments of the event.</param>
		private static void onPreviewTextInput(object sender, TextCompositionEventArgs args) {
			ITextInputMode textbox = (ITextInputMode)sender;

			// The candidate is the text with the typed text in place of the selection, at the
			// caret: "12" with the caret at the start plus "-" is checked as "-12".
			string newText = textbox.Text + args.Text;
			if (args.OriginalSource is TextBox input)
				newText = input.Text.Remove(input.SelectionStart, input.SelectionLength).Insert(input.SelectionStart, args.Text);
			// Marking the event handled drops the keystroke, so rejected characters never reach
			// the text.
			args.Handled = !isTextValidOnRule(newText, textbox.InputMode);
		}

		/// <summary>
		/// Is a given text value valid according to a specified input mode
		/// </summary>
		/// <param name="text">The text to check</param>
		/// <param name="inputMode">The input mode rule to check against</param>
		/// <returns></returns>
		private static bool isTextValidOnRule(string text, TextInputMode inputMode) {
			// Check text on input need
			if (string.IsNullOrEmpty(text)) {
				// Empty text passes in every mode, so a field can always be cleared.
				return true;
			}

			// None
			if (inputMode == TextInputMode.AnyText) {
				return true;
			}

			// Integers
			if (inputMode == TextInputMode.Integers) {
				int value;
				// Parsing uses the current culture, and values outside int range such as
				// "2147483648" are rejected.
				return int.TryParse(text, out value);
			}

			// Decimals
			if (inputMode == TextInputMode.Decimals) {
				// A text ending in its only '.', such as "12." or ".", is accepted even if it does
				// not parse, so the point can be typed before its fraction digits. "1.2." is
				// rejected.
				bool atLeastHasADecimalPoint = text.EndsWith(".") && text.Count(c => c == '.') == 1;

				double value;
				// Parsing uses the current culture's number format.
				return double.TryParse(text, out value) || atLeastHasADecimalPoint;
			}

			// Do not support any other input modes
			throw new InvalidProgramException($"InputMode.{inputMode} is not supported");
		}

		#endregion

		#region Xml

		/// <summary>
		/// Try to get an attribute named <paramref name="name"/> from this Xml reader,
		/// transfer the output to a given value using the function <paramref name="transferFunction"/>.
		/// Return <paramref name="fallbackValue"/> if anything failed.
		/// </summary>
		/// <typeparam name="T">The type to return</typeparam>
		/// <param name="reader">The xml reader to read from</param>
		/// <param name="name">The name of the attribute</param>
		/// <param name="transferFunction">The transfer function</param>
		/// <param name="fallbackValue">A fallback value</param>
		public static T TryGetAttribute<T>(this XmlReader reader, string name, T fallbackValue, Func<string, T> transferFunction) {
			// GetAttribute returns null for a missing attribute. That null still goes to
			// transferFunction, and any exception it throws, such as from int.Parse(null), yields
			// fallbackValue.
			try {
				var attValue = reader.GetAttribute(name);
				return transferFunction(attValue);
			} catch {
				return fallbackValue;
			}
		}



		#endregion

		#region View Mode

		/// <summary>
		/// The view mode attached property, to be used on any user control or visual element group
		/// </summary>
		public static readonly DependencyProperty ViewModeProperty =
			DependencyProperty.RegisterAttached(
				"ViewMode",
				typeof(ItemViewMode),
				typeof(UIElement),
				new PropertyMetadata(ItemViewMode.None));
		
		/// <summary>
		/// Gets the value of the ViewMode attached property for a given object
		/// </summary>
		/// <param name="obj">The object to get the property value from</param>
		/// <returns></returns>
		public static ItemViewMode GetViewMode(DependencyObject obj) {
			// Returns ItemViewMode.None on elements where the property was never set.
			return (ItemViewMode)obj.GetValue(ViewModeProperty);
		}

		/// <summary>
		/// Sets the value of the ViewMode attached property for a given object
		/// </summary>
		/// <param name="obj">The object to set the property on</param>
		/// <param name="value">The new value of the property</param>
		public static void SetViewMode(DependencyObject obj, ItemViewMode value) {
			obj.SetValue(ViewModeProperty, value);
		}
		
		#endregion
		
		#region Tip
		
		/// <summary>
		/// The item tip attached property
		/// </summary>
		public static readonly DependencyProperty ItemTipProperty =
			DependencyProperty.RegisterAttached("ItemTip",
												typeof(string),
												typeof(UserControl),
												new PropertyMetadata(string.Empty));

		/// <summary>
		/// Gets the ItemTip attached property for a user control
		/// </summary>
		public static string GetItemTip(DependencyObject obj) {
			return (string)obj.GetValue(ItemTipProperty);
		}


		/// <summary>
		/// Sets the ItemTip attached property for a user control
		/// </summary>
		public static void SetItemTip(DependencyObject obj, string value) {
			obj.SetValue(ItemTipProperty, value);
		}

		#endregion Tip

		#region Description

		/// <summary>
		/// The item description attached property
		/// </summary>
		public static readonly DependencyProperty ItemDescriptionProperty =
			DependencyProperty.RegisterAttached("ItemDescription",
												typeof(string),
												typeof(UserControl),
												new PropertyMetadata(string.Empty));

		/// <summary>
		/// Gets the ItemDescription attached property for a user control
		/// </summary>
		public static string GetItemDescription(DependencyObject obj) {
			return (string)obj.GetValue(ItemDescriptionProperty);
		}

		/// <summary>
		/// Sets the ItemDescription attached property for a user control
		/// </summary>
		public static void SetItemDescription(DependencyObject obj, string value) {
			obj.SetValue(ItemDescriptionProperty, value);
		}

		#endregion Description
		
		#region Name

		/// <summary>
		/// The item name attached property
		/// </summary>
		public static readonly DependencyProperty ItemNameProperty =
			DependencyProperty.RegisterAttached("ItemName",
												typeof(string),
												typeof(UserControl),
	
										 		new PropertyMetadata(string.Empty));
		
		/// <summary>
		/// Gets the ItemName attached property for a user control
		/// </summary>
		public static string GetItemName(DependencyObject obj) {
			return (string)obj.GetValue(ItemNameProperty);
		}

		/// <summary>
		/// Sets the ItemName attached property for a user control
		/// </summary>
		public static void SetItemName(DependencyObject obj, string value) {
			obj.SetValue(ItemNameProperty, value);
		}

		#endregion Name

		#region Dicom Tag

		/// <summary>
		/// The item dicom tag attached property
		/// </summary>
		public static readonly DependencyProperty ItemDicomTagProperty =
			DependencyProperty.RegisterAttached("ItemDicomTag",
												typeof(string),
												typeof(UserControl),
												new PropertyMetadata(string.Empty));

		/// <summary>
		/// Gets the ItemDicomTag attached property for a user control
		/// </summary>
		public static string GetItemDicomTag(DependencyObject obj) {
			return (string)obj.GetValue(ItemDicomTagProperty);
		}

		/// <summary>
		/// Sets the ItemDicomTag attached property for a user control
		/// </summary>
		public static void SetItemDicomTag(DependencyObject obj, string value) {
			obj.SetValue(ItemDicomTagProperty, value);
		}

		#endregion

		#region Dicom Parameters

		/// <summary>
		/// The item dicom parameters attached property
		/// </summary>
		public static readonly DependencyProperty ItemDicomParametersProperty =
			DependencyProperty.RegisterAttached("ItemDicomParameters",
												typeof(string),
												typeof(UserControl),
												new PropertyMetadata(string.Empty));

		/// <summary>
		/// Gets the ItemDicomParameters attached property for a user control
		/// </summary>
		public static string GetItemDicomParameters(DependencyObject obj) {
			return (string)obj.GetValue(ItemDicomParametersProperty);
		}

		/// <summary>
		/// Sets the ItemDicomParameters attached property for a user control
		/// </summary>
		public static void SetItemDicomParameters(DependencyObject obj, string value) {
			obj.SetValue(ItemDicomParametersProperty, value);
		}

		#endregion
	}
}
