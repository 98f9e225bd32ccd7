/*
 * Binding converter that shows a TimeSpan as mm:ss, or as hh:mm:ss once it reaches an hour.
 */
using TorroRen.Helpers;
using System;

namespace TorroRen.Converters
{
    public class TimeSpanToFormattedStringConverter : OneWayConverterBase<TimeSpan, string>
    {
        public override string Convert(TimeSpan input, object parameter)
        {
            return input.ToFormattedString();
        }
    }
}
