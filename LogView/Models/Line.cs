/*
 * One displayed log line: its text and the color given when it was created, Black when no
 * highlight matched.
 */
using System.Windows;
using System.Windows.Media;

namespace LogView.Models
{
    public class Line
    {
        public string Text { get; set; }
        public Color HighlightColor { get; private set; }

        public Line(string text)
        {
            Text = text;
            HighlightColor = Colors.Black;
        }
        public Line(string text,Color highlightColor)
        {
            Text = text;
            HighlightColor = highlightColor;
        }
    }
}
