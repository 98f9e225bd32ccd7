using TordaVex.Helpers;
using TorroRen.Helpers;
using FormItems.Abstractions;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TordaVex.UserControls
{
    /// <summary>
    /// Interaction logic for IntegerUpDown.xaml
    /// </summary>
    public partial class IntegerUpDown : UserControl, IIntegerUpDownControl
    {
        public static readonly DependencyProperty ValueProperty = DP.Register<int, IntegerUpDown>("Value", ValueChangedCallback);

        /// <summary>
        /// A raised minimum lifts a value below it.
        /// </summary>
        public static readonly DependencyProperty MinimumValueProperty = DP.Register<int, IntegerUpDown>("MinimumValue", MinimumValueChangedCallback);

        private bool userEditing;

        /// <summary>
        /// Raised on every change of Value.
        /// </summary>
        public event EventHandler<IntegerUpDownValueChangedEventArgs> ValueChanged;

        /// <summary>
        /// Raised only when the user typed or stepped the value.
        /// </summary>
        public event EventHandler<IntegerUpDownValueChangedEventArgs> ManualValueChanged;

        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public int MinimumValue
        {
            get { return (int)GetValue(MinimumValueProperty); }
            set { SetValue(MinimumValueProperty, value); }
        }

        public IntegerUpDown()
        {
            InitializeComponent();
            valueTextBox.Text = Value.ToString();
        }

        /// <summary>
        /// Shows no value until the value is set again.
        /// </summary>
        public void Invalidate()
        {
            valueTextBox.Text = string.Empty;
        }

        private static void ValueChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (IntegerUpDown)d;
            var args = new IntegerUpDownValueChangedEventArgs((int)e.OldValue, (int)e.NewValue);
            if (control.valueTextBox.Text != args.NewValue.ToString())
                control.valueTextBox.Text = args.NewValue.ToString();
            control.ValueChanged?.Invoke(control, args);
            if (control.userEditing)
                control.ManualValueChanged?.Invoke(control, args);
        }

        private static void MinimumValueChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (IntegerUpDown)d;
            if (control.Value < control.MinimumValue)
                control.Value = control.MinimumValue;
        }

        private void SetByUser(int value)
        {
            userEditing = true;
            Value = Math.Max(value, MinimumValue);
            userEditing = false;
        }

        private void ValueTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !e.Text.All(char.IsDigit);
        }

        private void ValueTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (int.TryParse(valueTextBox.Text, out int value) && value != Value)
                SetByUser(value);
        }

        private void UpButton_Click(object sender, RoutedEventArgs e)
        {
            SetByUser(Value + 1);
        }

        private void DownButton_Click(object sender, RoutedEventArgs e)
        {
            SetByUser(Value - 1);
        }
    }

    public class IntegerUpDownValueChangedEventArgs : EventArgs
    {
        public IntegerUpDownValueChangedEventArgs(int oldValue, int newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public int OldValue { get; }

        public int NewValue { get; }
    }
}
