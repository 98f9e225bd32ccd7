/*
 * Shows ffmpeg output in a scrolling list, one read-only wrapping TextBox per line, with output
 * and error lines styled the same. The copy button joins every line's text, each followed by a
 * newline, puts the result on the clipboard and briefly shows a notice.
 */
using TorroRen.Helpers;
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TorroRen.Windows
{
    /// <summary>
    /// Interaction logic for FfmpegLogWindow.xaml
    /// </summary>
    public partial class FfmpegLogWindow : Window
    {
        public FfmpegLogWindow()
        {
            InitializeComponent();
        }

        public void AppendOutputLine(string line)
        {
            TextBox tb = new TextBox()
            {
                Text = line,
                TextWrapping = TextWrapping.Wrap,
                IsReadOnly = true,
                Foreground = new SolidColorBrush(Colors.Black),
                BorderThickness = new Thickness(0),
                Width = listView.Width - 50
            };
            listView.Items.Add(tb);
            // Scrolls to the new line so the latest output stays visible.
            listView.ScrollIntoView(tb);
        }

        public void AppendErrorLine(string line)
        {
            TextBox tb = new TextBox()
            {
                Text = line,
                TextWrapping = TextWrapping.Wrap,
                IsReadOnly = true,
                Foreground = new SolidColorBrush(Colors.Black),
                BorderThickness = new Thickness(0),
                Width = listView.Width - 50
            };
            listView.Items.Add(tb);
            listView.ScrollIntoView(tb);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void CopyButton_Click(object sender, RoutedEventArgs e)
        {
            StringBuilder s = new StringBuilder();
            foreach (var item in listView.Items)
            {
                // Every item added by the append methods is a TextBox, so this cast holds for
                // them.
                TextBox tb = item as TextBox;
                s.Append(tb.Text);
                s.Append(Environment.NewLine);
            }

            Clipboard.SetText(s.ToString());
            // The notice fades in over 0.1 and its completion callback starts a fade-out over 1.
            Animations.FadeIn(copiedNotif, 0.1, () => Animations.FadeOut(copiedNotif, 1));
        }
    }
}
