/*
 * Multi-value converter that turns an ItemViewMode and an optional integer opacity percentage into
 * a solid brush, picking the color per mode from three settable properties; conversion runs one
 * way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Color = System.Windows.Media.Color;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;

namespace TordaVex.Converters {
	using Models;

	public class ViewModeOpacityToBrushConverter : IMultiValueConverter {
		public Color NoneColor { get; set; }
		public Color ReadOnlyColor { get; set; }
		public Color RequiredColor { get; set; }

		public object Convert(
			object[] values, Type targetType, object parameter, CultureInfo culture
		)
		{
			// values[0] must be an ItemViewMode or the call throws, and values needs at least two
			// entries or indexing throws.
			if( values[ 0 ] is ItemViewMode viewMode )
			{
				var opacity = 1.0;
				// A second value that is not an int keeps full opacity; for example, 40 gives 0.4.
				if( values[ 1 ] is int opacityPercentage ) {
					opacity = opacityPercentage / 100.0;
				}

				switch( viewMode ) {
				case ItemViewMode.None:
					return new SolidColorBrush( NoneColor ) { Opacity = opacity };
				case ItemViewMode.ReadOnly:
					return new SolidColorBrush( ReadOnlyColor ) { Opacity = opacity };
				case ItemViewMode.Required:
					return new SolidColorBrush( RequiredColor ) { Opacity = opacity };

				default:
					// Any mode value beyond the three handled members throws here.
					throw new InvalidOperationException();
				}
			}
			else {
				throw new InvalidOperationException();
			}
		}

		public object[] ConvertBack(
			object value, Type[] targetTypes, object parameter, CultureInfo culture
		)
		{
			throw new NotImplementedException();
		}
	}
}
