using System;
using System.Globalization;

namespace TorroRen.Converters
{
    public abstract partial class OneWayConverterBase<TInput, TOutput>
    {
        /// <summary>
        /// Conversions go from source to target only, so bindings using these must be one-way.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
