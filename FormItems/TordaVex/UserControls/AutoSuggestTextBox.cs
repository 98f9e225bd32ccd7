using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace TordaVex.UserControls
{
    /// <summary>
    /// A text box that offers the strings of its <see cref="ItemsSource"/> that hold the typed
    /// text, in a list under it; a click or Enter takes the picked one.
    /// </summary>
    public class AutoSuggestTextBox : TextBox
    {
        private readonly ListBox suggestionsList = new ListBox { MaxHeight = 160 };
        private readonly Popup suggestionsPopup;
        private int lastLineCount = -1;

        /// <summary>
        /// Raised when the count of lines the text takes changes.
        /// </summary>
        public event EventHandler LineCountChanged;

        public IEnumerable<string> ItemsSource { get; set; }

        public AutoSuggestTextBox()
        {
            // The item's own border holds the frame and fill, which PrepareForPrintingOnImage clears.
            Background = Brushes.Transparent;
            BorderThickness = new Thickness(0);
            suggestionsPopup = new Popup
            {
                PlacementTarget = this,
                Placement = PlacementMode.Bottom,
                StaysOpen = false,
                Child = suggestionsList
            };
            suggestionsList.PreviewMouseLeftButtonUp += (sender, e) => TakeSuggestion();
            suggestionsList.KeyDown += SuggestionsList_KeyDown;
            SizeChanged += (sender, e) => CheckLineCount();
        }

        /// <summary>
        /// Leaves the text as it is, to be read and printed but not edited.
        /// </summary>
        public void Disable()
        {
            IsReadOnly = true;
            IsTabStop = false;
            suggestionsPopup.IsOpen = false;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            // LineCount is only right once the new text is laid out.
            Dispatcher.BeginInvoke(new Action(CheckLineCount), DispatcherPriority.Loaded);

            if (IsReadOnly || !IsKeyboardFocusWithin || ItemsSource == null || string.IsNullOrEmpty(Text))
            {
                suggestionsPopup.IsOpen = false;
                return;
            }
            var suggestions = ItemsSource
                .Where(s => s.IndexOf(Text, StringComparison.OrdinalIgnoreCase) >= 0 && s != Text)
                .ToList();
            suggestionsList.ItemsSource = suggestions;
            suggestionsPopup.MinWidth = ActualWidth;
            suggestionsPopup.IsOpen = suggestions.Count > 0;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (!suggestionsPopup.IsOpen)
                return;
            if (e.Key == Key.Down)
            {
                suggestionsList.SelectedIndex = 0;
                ((ListBoxItem)suggestionsList.ItemContainerGenerator.ContainerFromIndex(0))?.Focus();
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                suggestionsPopup.IsOpen = false;
                e.Handled = true;
            }
        }

        private void SuggestionsList_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                TakeSuggestion();
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                suggestionsPopup.IsOpen = false;
                Focus();
            }
        }

        private void TakeSuggestion()
        {
            if (suggestionsList.SelectedItem is string suggestion)
            {
                Text = suggestion;
                CaretIndex = Text.Length;
            }
            suggestionsPopup.IsOpen = false;
            Focus();
        }

        private void CheckLineCount()
        {
            var lineCount = LineCount;
            if (lineCount < 0 || lineCount == lastLineCount)
                return;
            lastLineCount = lineCount;
            LineCountChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
