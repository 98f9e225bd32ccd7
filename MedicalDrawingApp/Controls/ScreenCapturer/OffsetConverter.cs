using System;
using System.Globalization;
using System.Windows.Data;

namespace MedicalDrawingApp.Controls.ScreenCapturer
{
    /// <summary>
    /// Custom value converter
    /// </summary>
    public class OffsetConverter : IValueConverter
    {
        /// <summary>
        /// Offset value to add
        /// </summary>
        public double Offset { get; }

        /// <summary>
        /// Creates new instance of <see cref="OffsetConverter"/>
        /// </summary>
        public OffsetConverter(double offset)
        {
            Offset = offset;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a double gives 0.0, still a double for the target.
            if (value is double val)
            {
                return val + Offset;
            }
            else return 0.0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only; a TwoWay binding will throw.
            throw new NotSupportedException();
        }
    }
}
