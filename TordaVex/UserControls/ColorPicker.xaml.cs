/*
 * Lists every named color from the WPF Colors class in a popup, filters that list by name as the
 * user types, and stores the clicked color in SelectedColor. The constructor fills allColors once;
 * each search clears FilteredColors and refills it from allColors, and a color button click closes
 * the popup, sets the value and raises ColorChanged.
 */
using TordaVex.Helpers;
using TorroRen.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace TordaVex.UserControls
{
    /// <summary>
    /// Interaction logic for ColorPicker.xaml
    /// </summary>
    public partial class ColorPicker : UserControl
    {
        /// <summary>
        /// Keyed by the Colors property name; search matches against these keys, not against the
        /// color values.
        /// </summary>
        private readonly Dictionary<string, Color> allColors;
        public event EventHandler? ColorChanged;
        public static readonly DependencyProperty SelectedColorProperty = DP.Register<Color, ColorPicker>("SelectedColor", Colors.Black);

        public Color SelectedColor
        {
            get => (Color)GetValue(SelectedColorProperty);
            set => SetValue(SelectedColorProperty, value);
        }

        public ObservableCollection<Color> FilteredColors { get; set; } = [];

        public ColorPicker()
        {
            InitializeComponent();

            allColors = [];
            // GetProperties returns the public static color properties, so GetValue below takes a
            // null target.
            foreach (var p in typeof(Colors).GetProperties())
            {
                var color = (Color)p.GetValue(null, null)!;
                var name = p.Name;
                allColors.Add(name, color);
                FilteredColors.Add(color);
            }
        }

        private void MainButton_Click(object sender, RoutedEventArgs e)
        {
            mainPopup.IsOpen = !mainPopup.IsOpen;
        }

        private void SearchColorTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var keyword = (sender as TextBox)!.Text.ToLower();
            if (string.IsNullOrEmpty(keyword)) placeholder.Visibility = Visibility.Visible;
            else placeholder.Visibility = Visibility.Hidden;

            FilteredColors.Clear();
            // Both sides are lowercased, so matching ignores case: "blue" keeps AliceBlue and
            // BlueViolet, and an empty keyword keeps every color.
            var targetColors = allColors.Where((c) => c.Key.ToLower().Contains(keyword)).Select((kv) => kv.Value);
            foreach (var c in targetColors)
            {
                FilteredColors.Add(c);
            }
        }

        private void ColorButton_Click(object sender, RoutedEventArgs e)
        {
            mainPopup.IsOpen = false;

            // The cast expects the clicked button's DataContext to be the Color item it shows.
            var c = ((Color)(sender as Button)!.DataContext);
            SetValue(SelectedColorProperty, c);
            ColorChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
