using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TordaVex.Helpers;
using TordaVex.Models;
using FormItems.Abstractions;
using FormItems.Helpers;
using FormItems.Models;
using Path = System.Windows.Shapes.Path;


namespace TordaVex.FormItems {
	/// <summary>
	/// A checked box form control
	/// </summary>
	public partial class CheckedBox : UserControl, IFormItem, IGroupable, ICheckBox {
		/// <summary>
		/// The tab index of the inner button
		/// </summary>
		int IFormItem.TabIndex {
			// Forwarded to the inner button because the button is the element that takes keyboard
			// focus.
			get { return btn.TabIndex; }
			set { btn.TabIndex = value; }
		}

		/// <summary>
		/// Is this item checked
		/// </summary>
		public bool IsChecked {
			get { return isChecked; }
			set {
				// Set property
				isChecked = value;

				// Update UI
				Path checkMark = (Path)btn.Template.FindName("checkMark", btn);
				// Hidden keeps the mark's layout space. CheckChanged is raised on every set, even
				// when the value is unchanged.
				if (value)
					checkMark.Visibility = Visibility.Visible;
				else
					checkMark.Visibility = Visibility.Hidden;

				// Raise the check changed event
				CheckChanged?.Invoke(this, new CheckChangedEventArgs(value));
			}
		}

		bool IFormItem.IsHitTestVisible {
			get { return IsHitTestVisible; }
			set { IsHitTestVisible = value; }
		}

		/// <summary>
		/// Is this item apart of a grouping
		/// </summary>
		public bool IsGrouped => !string.IsNullOrEmpty(GroupId);

		/// <summary>
		/// Does this checked box has a value
		/// </summary>
		public bool HasValue => true;

		/// <summary>
		/// The identifier of the current group the checked item is in
		/// </summary>
		public string GroupId { get; private set; }

		/// <summary>
		/// Is this item checking enabled (should this item respond to mouse button clicks)
		/// </summary>
		public bool IsCheckingEnabled { get; set; }

		/// <summary>
		/// Raised when the <see cref="IsChecked"/> property changes
		/// </summary>
		public event EventHandler<CheckChangedEventArgs> CheckChanged;

		/// <summary>
		/// Are we checked
		/// </summary>
		private bool isChecked = true;

		/// <summary>
		/// Create a new instance of a checked box form control
		/// </summary>
		public CheckedBox() {
			// Starts ungrouped and not toggleable. Clicks only toggle after PrepareForActualUse.
			InitializeComponent();
			Ungroup();
			IsCheckingEnabled = false;
		}

		/// <summary>
		/// Invoked when the mouse is clicked on our button
		/// </summary>
		private void Button_Click(object sender, RoutedEventArgs e) {
			if (IsCheckingEnabled)
				IsChecked = !IsChecked;
		}

		/// <summary>
		/// Prepares this form item to be actually used in a production environment
		/// </summary>
		public void PrepareForActualUse() {
			IsCheckingEnabled = true;
			// The design-time border is removed for use.
			btn.BorderThickness = new Thickness(0);
			this.IsHitTestVisible = true;

			// In ReadOnly mode the button is disabled, so clicks never reach Button_Click.
			ItemViewMode viewMode = (ItemViewMode)this.GetValue(Extensions.ViewModeProperty);
			if (viewMode == ItemViewMode.ReadOnly)
				btn.IsEnabled = false;


		}

		/// <summary>
		/// Prepare this form item to be printed on an image
		/// </summary>
		public void PrepareForPrintingOnImage() {
			// Transform the background to a transparent brush
			btn.Background = new SolidColorBrush(Colors.Transparent);
		}

		/// <summary>
		/// Focus on this form item and highlight it
		/// </summary>
		public void FindMe() {
			// There's no find functionality for
			// this item type
		}

		/// <summary>
		/// Clone this checkbox
		/// </summary>
		public IFormItem Clone() {
			// Checked state is not copied, so the clone starts checked.
			CheckedBox clonedCheckBox = new CheckedBox { IsCheckingEnabled = IsCheckingEnabled };
			((IFormItem)clonedCheckBox).TabIndex = ((IFormItem)this).TabIndex;
			if (IsGrouped) {
				// The clone shares the group id and so joins the same group.
				clonedCheckBox.Group(GroupId);
			}

			return clonedCheckBox;
		}

		/// <summary>
		/// Group this checked box with other checked boxes using a unique group id
		/// </summary>
		/// <param name="groupId">The group id of the grouping</param>
		public void Group(string groupId) {
			GroupId = groupId;
		}

		/// <summary>
		/// Ungroup this checked box
		/// </summary>
		public void Ungroup() {
			GroupId = null;
		}


	}
}
