/*
 * Floating editor for one InsertionRectangle that shows and edits its position, size, line count,
 * font size, text or dropdown options, name, description, tip and tag fields. ShowForItem loads
 * the rectangle's values into the up-down controls, registers the window with the rectangle and
 * chooses which option panels apply to the item's type. It then shows the window fully
 * transparent, moves it beside the item and makes it opaque. Manual edits to width, line count,
 * font size or input mode reset the size preset to Custom, and width and height copy each other
 * while BindWidthToHeight is set. Closing is cancelled while the tag field is enabled and holds an
 * invalid code; otherwise the window unregisters from the rectangle and detaches its input-mode
 * handler.
 */
using DocScanFx_Form_Editor.UserControls;
using TordaVex.FormItems;
using TordaVex.Helpers;
using TordaVex.Models;
using TordaVex.UserControls;
using FormItems.Abstractions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TordaVex.Windows
{
    /// <summary>
    /// Interaction logic for ItemPropertiesWindow.xaml
    /// </summary>
    public partial class ItemPropertiesWindow : Window , IPropertiesWindow
    {
        /// <summary>
        /// Static, so one setting applies to every instance; ShowSpecializedOptions reads it to
        /// show or hide the tag box, and Window_Closing reads it to decide whether tag validation
        /// can block closing.
        /// </summary>
        public static bool IsDicomTagEnabled
        {
            get;set;
        }


        public IIntegerUpDownControl XControl => xControl;


        public IIntegerUpDownControl YControl => yControl;


        public IIntegerUpDownControl WidthControl => widthControl;


        /// <summary>
        /// Exposes the height control under the line-count name; LinesControlEnabled enables and
        /// disables this same control.
        /// </summary>
        public IIntegerUpDownControl LineCountControl => heightControl;


        public IIntegerUpDownControl FontSizeControl => fontSizeControl;


        public IItemSizePresetSelector ItemSizePresetSelector => sizePresetSelector;

        public IItemTextEditor TextEditor => textFieldEditor;

        public IViewModeSelector ViewModeSelector => viewModeSelector;

        public IDropDownOptionsDesigner DropDownOptionsDesigner => dropdownDesigner;

        public AutoSuggestTextBox ItemNameTextBox => itemNameTextBox;

        public TextBox ItemDescriptionTextBox => itemDescriptionTextBox;

        public TextBox ItemTipTextBox => itemTipTextBox;

        public IHexCodeBox ItemDicomTagBox => dicomTagInputBox;

        public TextBox  ItemDicomParametersTextBox => dicomParametersTextBox;

        /// <summary>
        /// While true, WidthControlValueChanged and HeightControlValueChanged copy each new value
        /// into the other control, keeping width and height equal.
        /// </summary>
        public bool BindWidthToHeight { get; set; }

        /// <summary>
        /// Disabling the control also calls Invalidate on it; enabling it only changes IsEnabled.
        /// </summary>
        public bool LinesControlEnabled
        {
            get => heightControl.IsEnabled;
            set
            {
                heightControl.IsEnabled = value;

                if (!value)
                {
                    heightControl.Invalidate();
                }
            }
        }

        /// <summary>
        /// Set only in ShowForItem, and the other handlers read it without a null check, so
        /// ShowForItem must run before they fire.
        /// </summary>
        public InsertionRectangle TargetFormItem
        {
            get;
            private set;
        }

        /// <summary>
        /// Becomes the suggestion source of the name box each time ShowForItem runs, so it must be
        /// assigned before that call to take effect.
        /// </summary>
        public IEnumerable<string> CustomDicomMacros
        {
            get;
            set;
        }

        public ItemPropertiesWindow()
        {
            InitializeComponent();
            WindowKeyHoldExtension.RegisterForKeyHolding(this);
            WindowKeyHoldExtension.CloseOnEscape(this);

            
        }

        /// <summary>
        /// Width, height and font size are truncated by the int cast (12.9 gives 12), while the
        /// canvas Left and Top go through Convert.ToInt32, which rounds to even (12.5 gives 12,
        /// 13.5 gives 14).
        /// </summary>
        public void ShowForItem(InsertionRectangle rectangle , double scale)
        {
            itemNameTextBox.ItemsSource = CustomDicomMacros;
            TargetFormItem = rectangle;
            Topmost = true;
            widthControl.Value = (int)rectangle.AreaWidth;
            heightControl.Value = (int)rectangle.AreaHeight;
            xControl.Value = Convert.ToInt32(rectangle.GetValue(Canvas.LeftProperty));
            yControl.Value = Convert.ToInt32(rectangle.GetValue(Canvas.TopProperty));
            fontSizeControl.Value = (int)rectangle.FontSize;
            rectangle.RegisterPropertiesWindow(this);
            ShowSpecializedOptions();
            // Show must come before SetPosition so that ActualHeight reflects the window for the
            // clamp there; staying transparent until then keeps it from appearing at its previous
            // spot.
            Opacity = 0;

            Show();
            SetPosition(scale);
            Opacity = 1;

            // This subscription is removed in Window_Closing once a close goes ahead.
            if (rectangle.FormItem is ITextInputMode inputModeEditableControl)
            {
                inputModeEditableControl.InputModeChanged += InputModeEditableControl_InputModeChanged;
            }
        }

        private void InputModeEditableControl_InputModeChanged(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// The item area is relative to the main window, so the main window's Left and Top are
        /// added to move it into screen terms; the window is placed 75 units above the item's top
        /// and 50 units to its side.
        /// </summary>
        private void SetPosition(double scale)
        {
            double left = System.Windows.Application.Current.MainWindow.Left;
            double top = System.Windows.Application.Current.MainWindow.Top;

            double distance = 50;

            Rect workingArea = SystemParameters.WorkArea;

            ItemAreaInfo ctrlInfo = TargetFormItem.GetAreaInfoRelativeToMainWindow();

            Top = top + ctrlInfo.Y - 75;

            // Example: work area height 1040, ActualHeight 400, computed Top 700 gives 700 + 400
            // >= 1040, so Top becomes 630; a negative Top becomes 10.
            if (Top + ActualHeight >= workingArea.Height)
                Top = workingArea.Height - ActualHeight - 10;
            else if (Top < 0)
                Top = 10;

           

            // Only the item width is multiplied by scale. Example: main Left 100, X 300, width
            // 200, scale 1.5 gives posX = 100 + 300 + 300 + 50 = 750; if 750 + Width is not below
            // the work area width, the window goes to the item's left at 100 + 300 - Width - 50.
            double posX = left + ctrlInfo.X + ctrlInfo.Width * scale + distance;
            double rightEdge = posX + Width;

            if (rightEdge < workingArea.Width)
                Left = posX;
            else
                Left = left + ctrlInfo.X  - Width - distance; 

        }

        /// <summary>
        /// Types are matched exactly; checkbox types hide both option panels, and a type matching
        /// none of the three branches leaves both panels as they were. Hidden, unlike Collapsed,
        /// keeps the space these elements take in the layout.
        /// </summary>
        private void ShowSpecializedOptions()
        {
            if (IsDicomTagEnabled)
                dicomTagInputBox.Visibility = Visibility.Visible;
            else
                dicomTagInputBox.Visibility = Visibility.Hidden;

            if (TargetFormItem.FormItemType == typeof(CheckedBox) || TargetFormItem.FormItemType == typeof(UncheckedBox))
            {
                textOptionsBorder.Visibility = Visibility.Hidden;
                dropdownOptionsBorder.Visibility = Visibility.Hidden;
            }
            else if (TargetFormItem.FormItemType == typeof(OneLineText) || TargetFormItem.FormItemType == typeof(MultiLineText))
            {
                textOptionsBorder.Visibility = Visibility.Visible;
                dropdownOptionsBorder.Visibility = Visibility.Hidden;

                // Only multi-line text accepts Return and only one-line text offers the input-mode
                // control; in the dropdown branch only Combo gets it.
                textFieldEditor.AcceptReturn = TargetFormItem.FormItemType == typeof(MultiLineText);
                textFieldEditor.ShowInputModeControl = TargetFormItem.FormItemType == typeof(OneLineText);
                
               


            }
            else if (TargetFormItem.FormItemType == typeof(Combo) || TargetFormItem.FormItemType == typeof(Dropdown))
            {
                textOptionsBorder.Visibility = Visibility.Hidden;
                dropdownOptionsBorder.Visibility = Visibility.Visible;

                DropDownOptionsDesigner.ShowInputModeControl = TargetFormItem.FormItemType == typeof(Combo);
            }

            if (FormItemHelpers.IsTextBasedItem(TargetFormItem))
                fontSizeGroupBox.Visibility = Visibility.Visible;
            else
                fontSizeGroupBox.Visibility = Visibility.Hidden;


        }


        private void WidthControlValueChanged(object sender, IntegerUpDownValueChangedEventArgs e)
        {
            if (BindWidthToHeight)
                heightControl.Value = e.NewValue;
        }

        private void HeightControlValueChanged(object sender, IntegerUpDownValueChangedEventArgs e)
        {
            if (BindWidthToHeight)
                widthControl.Value = e.NewValue;
        }

        /// <summary>
        /// Makes the title bar a drag handle, moving the window only while the left button is down
        /// and the right one is up.
        /// </summary>
        private void TitleBarBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && e.RightButton == MouseButtonState.Released)
            {
                DragMove();
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
           
            // An empty code is accepted; otherwise the hex check must pass and the length must be
            // 8, 10 or 11, so a 7-character code cancels the close while the tag field is enabled.
            bool isValidDicomCode = ItemDicomTagBox.IsValidHexCode && (ItemDicomTagBox.HexCode.Length == 0  || ItemDicomTagBox.HexCode.Length == 8 || ItemDicomTagBox.HexCode.Length == 10 || ItemDicomTagBox.HexCode.Length == 11);

            if ( IsDicomTagEnabled && !isValidDicomCode)
            {
                ItemDicomTagBox.NotifyInvalidInput();
                e.Cancel = true;
            }
            else
            {
                // Reached only when the close proceeds, so a cancelled close leaves the window
                // registered with its item.
                TargetFormItem.UnregisterPropertiesWindow();

                if (TargetFormItem.FormItem is ITextInputMode inputModeEditableControl)
                {
                    inputModeEditableControl.InputModeChanged -= InputModeEditableControl_InputModeChanged;
                }
            }
        }

        private void FindItem_Click(object sender, RoutedEventArgs e)
        {
            TargetFormItem.FindMe();
        }

        private void FontSizeControl_ValueChanged(object sender, IntegerUpDownValueChangedEventArgs e)
        {
            // Handles every ValueChanged, not just manual edits, and writes the size into the
            // app-wide LastSelectedFontSize resource as a double.
            App.Current.Resources["LastSelectedFontSize"] = Convert.ToDouble(e.NewValue);
            
        }

        private void FontSizeControl_ManualValueChanged(object sender, IntegerUpDownValueChangedEventArgs e)
        {
            InvalidatePreset();
        }

        private void WidthControl_ManualValueChanged(object sender, IntegerUpDownValueChangedEventArgs e)
        {
            InvalidatePreset();
        }

        private void LinesControl_ManualValueChanged(object sender, IntegerUpDownValueChangedEventArgs e)
        {
            InvalidatePreset();
        }

        /// <summary>
        /// Any manual size, font or input-mode edit means the item no longer matches a preset, so
        /// the selection resets to Custom.
        /// </summary>
        private void InvalidatePreset()
        {
            ItemSizePresetSelector.SelectedSizePreset = ItemSizePreset.Custom;
        }

        private void DropdownDesigner_ManualSelectedInputModeChanged(object sender, InputModeChangedArgs e)
        {
            InvalidatePreset();
        }

        private void TextFieldEditor_ManualSelectedInputModeChanged(object sender, InputModeChangedArgs e)
        {
            InvalidatePreset();
        }


        /// <summary>
        /// Explicit implementations forward to the window's own properties so code holding only
        /// IPropertiesWindow can read its size and move or fade it.
        /// </summary>
        double IPropertiesWindow.Left { get => Left; set => Left = value; }
        double IPropertiesWindow.Top { get => Top; set => Top = value; }

        double IPropertiesWindow.ActualWidth => ActualWidth;

        double IPropertiesWindow.ActualHeight => ActualHeight;

        double IPropertiesWindow.Opacity { get => Opacity; set => Opacity = value; }
    }
}
