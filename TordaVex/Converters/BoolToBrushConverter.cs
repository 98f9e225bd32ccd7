/*
 * Maps a bool to one of two settable brushes for one-way binding; either brush may be left null.
 */
using System;
using System.Windows.Media;

namespace TordaVex.Converters
{
    public class BoolToBrushConverter : OneWayConverter<bool, Brush>
    {
        public Brush TrueBrush { get; set; }
        public Brush FalseBrush { get; set; }

        public override Brush Convert(bool input, object parameter)
        {
            return input ? TrueBrush : FalseBrush;
        }
    }
}
