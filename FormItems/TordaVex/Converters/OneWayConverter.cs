/*
 * Base class for binding converters that work only from source to target, handing each value to a
 * typed Convert that subclasses supply.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace TordaVex.Converters
{
  public abstract class OneWayConverter<TInput, TOutput> : IValueConverter
  {
    /// <summary> 
    /// Converts TInput value to TOutput value 
    /// </summary> 
    public abstract TOutput Convert(TInput input, object parameter);

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // The cast throws for a value that is not a TInput; culture and targetType are ignored.
      return Convert((TInput)value, parameter);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }

  }
}
