using TordaVex.Helpers;
using TordaVex.Models;
using TorroRen.Helpers;
using FormItems.Abstractions;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TordaVex.UserControls
{
    /// <summary>
    /// Interaction logic for DropdownOptionsDesigner.xaml
    /// </summary>
    public partial class DropdownOptionsDesigner : UserControl, IDropDownOptionsDesigner
    {
        public static readonly DependencyProperty OptionsProperty = DP.Register<ObservableCollection<DropdownOption>, DropdownOptionsDesigner>("Options");

        public static readonly DependencyProperty ShowInputModeControlProperty = DP.Register<bool, DropdownOptionsDesigner>("ShowInputModeControl", false);

        public static readonly DependencyProperty SelectedInputModeProperty = DP.Register<TextInputMode, DropdownOptionsDesigner>("SelectedInputMode", TextInputMode.AnyText);

        public static readonly DependencyProperty SelectedFontFamilyProperty = DP.Register<FontFamily, DropdownOptionsDesigner>("SelectedFontFamily", Helpers.Fonts.All[0]);

        /// <summary>
        /// Is raised when user selects a different text input mode manually.
        /// </summary>
        public event EventHandler<InputModeChangedArgs> ManualSelectedInputModeChanged;

        public ObservableCollection<DropdownOption> Options
        {
            get { return (ObservableCollection<DropdownOption>)GetValue(OptionsProperty); }
            set { SetValue(OptionsProperty, value); }
        }

        public bool ShowInputModeControl
        {
            get { return (bool)GetValue(ShowInputModeControlProperty); }
            set { SetValue(ShowInputModeControlProperty, value); }
        }

        public TextInputMode SelectedInputMode
        {
            get { return (TextInputMode)GetValue(SelectedInputModeProperty); }
            set { SetValue(SelectedInputModeProperty, value); }
        }

        public FontFamily SelectedFontFamily
        {
            get { return (FontFamily)GetValue(SelectedFontFamilyProperty); }
            set { SetValue(SelectedFontFamilyProperty, value); }
        }

        public DropdownOptionsDesigner()
        {
            InitializeComponent();
            Options = new ObservableCollection<DropdownOption>();
        }

        /// <summary>
        /// The combo box only shows SelectedInputMode, so a selection that differs from it is the
        /// user's pick.
        /// </summary>
        private void InputModeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 1 && e.AddedItems[0] is TextInputMode newMode && newMode != SelectedInputMode)
            {
                var prevMode = SelectedInputMode;
                SelectedInputMode = newMode;
                ManualSelectedInputModeChanged?.Invoke(this, new InputModeChangedArgs(selectedMode: newMode, prevMode: prevMode));
            }
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(newOptionTextBox.Text))
                return;
            Options.Add(new DropdownOption { Content = newOptionTextBox.Text });
            newOptionTextBox.Clear();
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            Options.Remove((DropdownOption)((Button)sender).DataContext);
        }
    }
}
