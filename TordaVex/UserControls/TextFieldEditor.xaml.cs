/*
 * Exposes an editor's text, line-break acceptance, font and input mode as dependency properties
 * for binding. Only the input mode has logic of its own: a left click on a combo box item whose
 * DataContext is a TextInputMode reports the manual change through ManualTextInputModeChanged and
 * then stores it in SelectedInputMode. Changes made to SelectedInputMode by code or a binding
 * raise no event, so the event reports only the user's picks.
 */
using TordaVex.Helpers;
using TorroRen.Helpers;
using FormItems.Abstractions;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace TordaVex.UserControls
{
    /// <summary>
    /// Interaction logic for TextFieldEditor.xaml
    /// </summary>
    public partial class TextFieldEditor : UserControl, IItemTextEditor
    {
        public static readonly DependencyProperty SelectedInputModeProperty = DP.Register<TextInputMode, TextFieldEditor>(
            "SelectedInputMode", TextInputMode.AnyText);

        public static readonly DependencyProperty ShowInputModeControlProperty = DP.Register<bool, TextFieldEditor>(
            "ShowInputModeControl", false);

        /// <summary>
        /// The default is the first entry of Helpers.Fonts.All, read once when the type's static
        /// fields are initialized.
        /// </summary>
        public static readonly DependencyProperty SelectedFontFamilyProperty = DP.Register<FontFamily, TextFieldEditor>(
            "SelectedFontFamily", Helpers.Fonts.All[0]);

        public static readonly DependencyProperty AcceptReturnProperty = DP.Register<bool, TextFieldEditor>("AcceptReturn");

        public static readonly DependencyProperty TextProperty = DP.Register<string, TextFieldEditor>("Text");

        /// <summary>
        /// Is raised when user selects a different text input mode manually.
        /// </summary>
        public event EventHandler<InputModeChangedArgs> ManualTextInputModeChanged;

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool AcceptReturn
        {
            get { return (bool)GetValue(AcceptReturnProperty); }
            set { SetValue(AcceptReturnProperty, value); }
        }

        public bool ShowInputModeControl
        {
            get { return (bool)GetValue(ShowInputModeControlProperty); }
            set { SetValue(ShowInputModeControlProperty, value); }
        }

        public FontFamily SelectedFontFamily
        {
            get { return (FontFamily)GetValue(SelectedFontFamilyProperty); }
            set { SetValue(SelectedFontFamilyProperty, value); }
        }

        public TextInputMode SelectedInputMode
        {
            get { return (TextInputMode)GetValue(SelectedInputModeProperty); }
            set { SetValue(SelectedInputModeProperty, value); }
        }

        public TextFieldEditor()
        {
            InitializeComponent();
        }

        private void InputModeComboBoxItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ComboBoxItem item = (ComboBoxItem)sender;
            // Items whose DataContext is not a TextInputMode, and a click on the mode already
            // selected, fall through with no event and no change; with AnyText selected, for
            // example, clicking the AnyText item does nothing.
            if (item.DataContext is TextInputMode newMode &&
                newMode != SelectedInputMode)
            {
                // SelectedInputMode still holds the old mode here. The combo box binds it one-way,
                // so the pick is written back here, after the event.
                ManualTextInputModeChanged?.Invoke(this, 
                    new InputModeChangedArgs(selectedMode: newMode, prevMode: SelectedInputMode));
                // Code that reads SelectedInputMode after this line, including anything bound to
                // it, sees the new mode.
                SelectedInputMode = newMode;
            }
        }
    }
}
