/*
 * Keeps a four-button size picker and its SelectedSizePreset dependency property in step in both
 * directions. Code or a binding that sets the property reaches PresetChangedCallback, which checks
 * the radio button for that preset. A user who checks a button runs its Checked handler, which
 * writes the matching preset back to the property. The buttons show the choice, and the property
 * holds the value other code reads.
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
    /// Interaction logic for ItemSizePresetSelector.xaml
    /// </summary>
    public partial class ItemSizePresetSelector : UserControl, IItemSizePresetSelector
    {
        public static readonly DependencyProperty SelectedSizePresetProperty = DP.Register<ItemSizePreset, ItemSizePresetSelector>(
            "SelectedSizePreset",
            new PropertyChangedCallback(PresetChangedCallback));

        /// <summary>
        /// Bindings and styles set the value through SetValue directly and skip these accessors, so
        /// any extra logic belongs in PresetChangedCallback, not here.
        /// </summary>
        public ItemSizePreset SelectedSizePreset
        {
            get { return (ItemSizePreset)GetValue(SelectedSizePresetProperty); }
            set { SetValue(SelectedSizePresetProperty, value); }
        }

        /// <summary>
        /// Checking a button calls its handler, which stores the same preset again, and the chain
        /// ends there.
        /// </summary>
        private static void PresetChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ItemSizePresetSelector control = (ItemSizePresetSelector)d;
            ItemSizePreset preset = (ItemSizePreset)e.NewValue;
            // Presets without a case leave the checked button unchanged.
            switch (preset)
            {
                // Custom is the preset of an item sized by hand, and checking Custom stores it.
                case ItemSizePreset.Custom:
                    control.customRadioButton.IsChecked = true;
                    break;
                case ItemSizePreset.Small:
                    control.smallRadioButton.IsChecked = true;
                    break;
                case ItemSizePreset.Medium:
                    control.mediumRadioButton.IsChecked = true;
                    break;
                case ItemSizePreset.Large:
                    control.largeRadioButton.IsChecked = true;
                    break;
            }
        }

        /// <summary>
        /// InitializeComponent creates the four named radio buttons that PresetChangedCallback and
        /// the Checked handlers use.
        /// </summary>
        public ItemSizePresetSelector()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Checking Small stores Small, and the callback then sets smallRadioButton.IsChecked to
        /// true again; since it is already true, no second Checked event is raised.
        /// </summary>
        private void SmallRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            SelectedSizePreset = ItemSizePreset.Small;
        }

        private void MediumRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            SelectedSizePreset = ItemSizePreset.Medium;
        }

        private void LargeRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            SelectedSizePreset = ItemSizePreset.Large;
        }

        private void CustomRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            SelectedSizePreset = ItemSizePreset.Custom;
        }
    }
}
