/*
 * Adapts typed one-way conversions to WPF's object-based IValueConverter: the object Convert casts
 * the bound value to TInput and calls the typed override.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace TorroRen.Converters
{
    public abstract partial class OneWayConverterBase<TInput, TOutput> : IValueConverter
    {
        public abstract TOutput Convert(TInput input, object parameter);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert((TInput)value, parameter);
        }
    }
}
