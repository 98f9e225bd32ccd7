/*
 * Edits an ItemViewMode through three radio buttons and keeps the two in step both ways: each
 * Checked handler writes its mode to SelectedViewMode, and a change of SelectedViewMode, from a
 * binding or code, checks the matching button through the static change callback.
 */
using TordaVex.Helpers;
using TorroRen.Helpers;
using TordaVex.Models;
using FormItems.Abstractions;
using System.Windows;
using System.Windows.Controls;

namespace TordaVex.UserControls
{
    /// <summary>
    /// Interaction logic for ItemViewModeSelector.xaml
    /// </summary>
    public partial class ItemViewModeSelector : UserControl, IViewModeSelector
    {

        public ItemViewModeSelector()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty SelectedViewModeProperty = DP.Register<ItemViewMode, ItemViewModeSelector>(
            "SelectedViewMode", ItemViewMode.None,
            new PropertyChangedCallback(ViewModeChangedCallback));

        public ItemViewMode SelectedViewMode
        {
            get { return (ItemViewMode)GetValue(SelectedViewModeProperty); }
            set { SetValue(SelectedViewModeProperty, value); }
        }

        /// <summary>
        /// Runs only when the effective value changes, so the Checked handler that fires after
        /// IsChecked is set here writes back the same mode and causes no second call; a mode other
        /// than the three leaves every button as it was.
        /// </summary>
        private static void ViewModeChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ItemViewModeSelector control = (ItemViewModeSelector)d;
            ItemViewMode mode = (ItemViewMode)e.NewValue;
            if (mode == ItemViewMode.None)
            {
                control.noneRadioButton.IsChecked = true;
            }
            else if (mode == ItemViewMode.ReadOnly)
            {
                control.readonlyRadioButton.IsChecked = true;
            }
            else if (mode == ItemViewMode.Required)
            {
                control.requiredRadioButton.IsChecked = true;
            }
        }

        /// <summary>
        /// These three handlers are the only path from the buttons to SelectedViewMode; a button
        /// being unchecked raises none of them.
        /// </summary>
        private void ReadonlyRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            SelectedViewMode = ItemViewMode.ReadOnly;
        }

        private void RequiredRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            SelectedViewMode = ItemViewMode.Required;
        }

        private void NoneRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            SelectedViewMode = ItemViewMode.None;
        }
    }
}
