/*
 * Lets the user raise or lower the frame step with two buttons, keeping it in a dependency
 * property so it can be bound; the value can drop no lower than 1.
 */
using TorroRen.Helpers;
using System.Windows;
using System.Windows.Controls;

namespace TorroRen.UserControls
{
    /// <summary>
    /// Picks the frame step of the extraction: 1 takes every frame, 2 every second one, and so on.
    /// </summary>
    public partial class SkipValueSelector : UserControl
    {
        public static readonly DependencyProperty SelectedValueProperty = DP.Register<int, SkipValueSelector>("SelectedValue", 1);

        public SkipValueSelector()
        {
            InitializeComponent();
        }

        public int SelectedValue
        {
            get { return (int)GetValue(SelectedValueProperty); }
            set { SetValue(SelectedValueProperty, value); }
        }

        private void DecreaseButton_Click(object sender, RoutedEventArgs e)
        {
            // Without this check a click at 1 would give 0, below the smallest step.
            if (SelectedValue > 1)
                SelectedValue--;
        }

        private void IncreaseButton_Click(object sender, RoutedEventArgs e)
        {
            SelectedValue++;
        }
    }
}
