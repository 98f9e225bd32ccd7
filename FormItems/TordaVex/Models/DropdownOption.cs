using System.Windows.Media;

namespace TordaVex.Models
{
    /// <summary>
    /// One option of a Dropdown or Combo: its text and the colour it is shown in.
    /// </summary>
    public class DropdownOption : ObservableObject
    {
        private string content;
        private Color textColor = Colors.Black;

        public string Content
        {
            get => content;
            set
            {
                content = value;
                NotifyPropertyChanged(nameof(Content));
            }
        }

        public Color TextColor
        {
            get => textColor;
            set
            {
                textColor = value;
                NotifyPropertyChanged(nameof(TextColor));
                NotifyPropertyChanged(nameof(TextSolidBrush));
            }
        }

        public SolidColorBrush TextSolidBrush => new SolidColorBrush(TextColor);
    }
}
