using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using TordaVex.Helpers;
using TorroRen.Helpers;
using TordaVex.Models;
using TordaVex.UserControls;
using FormItems.Abstractions;
using FormItems.Helpers;

namespace TordaVex.FormItems {
    /// <summary>
    /// A new combo box
    /// </summary>
    public partial class Combo : UserControl, IFormItem, IDropdownItem, ITextInputMode {

        /// <summary>
        /// Forwarded to the inner combo box, which is the focusable element.
        /// </summary>
        int IFormItem.TabIndex {
            get { return comboBox.TabIndex; }
            set { comboBox.TabIndex = value; }
        }

        bool IFormItem.IsHitTestVisible {
            get { return IsHitTestVisible; }
            set { IsHitTestVisible = value; }
        }

        /// <summary>
        /// A backing dependency property instance for the <see cref="Text"/>
        /// </summary>
        public static readonly DependencyProperty TextProperty = DP.Register<string, Combo>("Text");

        /// <summary>
        /// A backing dependency property instance for the <see cref="SelectedOption"/> property
        /// </summary>
        public static readonly DependencyProperty SelectedOptionProperty =
            DP.Register<DropdownOption, Combo>("SelectedOption");

        /// <summary>
        /// A backing dependency property for the <see cref="ItemsSource"/> property
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DP.Register<ObservableCollection<DropdownOption>, Combo>("ItemsSource");

        /// <summary>
        /// Represents a collection of items that are used to be displayed within our combobox
        /// </summary>
        public ObservableCollection<DropdownOption> ItemsSource {
            get { return (ObservableCollection<DropdownOption>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// Gets or sets the selected option in the combobox items
        /// </summary>
        public DropdownOption SelectedOption {
            get { return (DropdownOption)GetValue(SelectedOptionProperty); }
            set { SetValue(SelectedOptionProperty, value); }
        }

        /// <summary>
        /// Gets or sets the text inside our combobox
        /// </summary>
        public string Text {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Does this dropdown has an actual value. i.e is it just spaces or is it empty while no option is selected
        /// </summary>
        public bool HasValue => !string.IsNullOrEmpty(Text) && !Text.All((char ch) => ch == ' ') || SelectedOption != null;

        /// <summary>
        /// Gets the input mode to be applied to the text of the textbox. This is an attached property
        /// accessor.
        /// </summary>
        public TextInputMode InputMode {
            // Stored in the shared attached property, so setting it runs InputModeChangedCallback,
            // which hooks text filtering on this control.
            get { return (TextInputMode)GetValue(Extensions.InputModeProperty); }
            set { SetValue(Extensions.InputModeProperty, value); }
        }

        /// <summary>
        /// An attached event fired when the input mode dependency property for this element changes
        /// </summary>
        public event RoutedEventHandler InputModeChanged {
            // Handlers receive the routed event raised by InputModeChangedCallback.
            add { AddHandler(Extensions.InputModeChangedEvent, value); }
            remove { RemoveHandler(Extensions.InputModeChangedEvent, value); }
        }


        /// <summary>
        /// Create a new instance of the Combo box editor
        /// </summary>
        public Combo() {
            InitializeComponent();
        }

        /// <summary>
        /// Prepares this item to be used by the imaging software
        /// </summary>
        public void PrepareForActualUse() {

            // Enable hit testing for this element
            this.IsHitTestVisible = true;

            // In ReadOnly mode the combo box is disabled, so neither typing nor selection is
            // possible.
            ItemViewMode viewMode = (ItemViewMode)this.GetValue(Extensions.ViewModeProperty);
            if (viewMode == ItemViewMode.ReadOnly)
                comboBox.IsEnabled = false;
        }

        /// <summary>
        /// Prepares this item to printed onto an image
        /// </summary>
        public void PrepareForPrintingOnImage() {
            // We need to replace the combobox with a textblock
            TextBlock replacementText = new TextBlock() {
                FontSize = comboBox.FontSize,
                FontFamily = comboBox.FontFamily,
                FontWeight = comboBox.FontWeight,
                Margin = new Thickness(5,3,0,0)
            };

            // Get the selected Option if available, if not check for text, and if both could not be retrieved,
            // just use the default text attached to this combo box
            DropdownOption selectedContent = comboBox.SelectedItem as DropdownOption;
            // A selected option wins over typed text. When neither is present, the text block
            // stays empty.
            if (selectedContent != null) {
                replacementText.Text = selectedContent.Content;
                replacementText.Foreground = selectedContent.TextSolidBrush;
            } else if(!string.IsNullOrEmpty(comboBox.Text)) {
                replacementText.Text = comboBox.Text;
                // Typed text has no option color, so it is printed in black.
                replacementText.Foreground = new SolidColorBrush(Colors.Black);
            }

            // Remove the logical child from our user control,
            // and place the text block inside
            this.RemoveLogicalChild(comboBox);
            // This replaces the combo box for good. FindMe and TabIndex still address the removed
            // comboBox afterwards.
            this.Content = replacementText;
        }

        /// <summary>
        /// Focus on this item
        /// </summary>
        public void FindMe() {
            Animations.FlashBorder(comboBox, Colors.LimeGreen, 0.2, 5);
        }

        /// <summary>
        /// Clone this item
        /// </summary>
        public IFormItem Clone() {
            // Setting InputMode runs its change callback, which clears Text if it does not fit the
            // mode.
            Combo clonedCombo = new Combo { Text = Text, InputMode = InputMode };
            clonedCombo.ItemsSource = new ObservableCollection<DropdownOption>();

            // Item sources
            if (ItemsSource.Count > 0) {
                // Copy item source elements
                foreach (DropdownOption comboItem in ItemsSource) {
                    // Options are copied as new instances with only Content and TextColor, so
                    // edits to the clone do not touch the original.
                    clonedCombo.ItemsSource.Add(new DropdownOption {
                        Content = comboItem.Content,
                        TextColor = comboItem.TextColor
                    });
                }

                // Selected option
                if (SelectedOption != null) {
                    // The selection is mapped by position because the clone holds different option
                    // instances. SelectedOption must be one of ItemsSource, or the index is -1 and
                    // the lookup throws.
                    int selectedIndex = ItemsSource.IndexOf(SelectedOption);
                    clonedCombo.SelectedOption = clonedCombo.ItemsSource[selectedIndex];
                }

            }

            // Tab index
            ((IFormItem)clonedCombo).TabIndex = ((IFormItem)this).TabIndex;

            // Return our new cloned box
            return clonedCombo;
        }
    }
}
