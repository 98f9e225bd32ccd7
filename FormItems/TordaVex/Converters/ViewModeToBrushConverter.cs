/*
 * Maps an ItemViewMode to one of three brush properties, so a binding can color an item by its
 * mode.
 */
using TordaVex.Models;
using System;
using System.Windows.Media;

namespace TordaVex.Converters
{
  public class ViewModeToBrushConverter : OneWayConverter<ItemViewMode, Brush>
  {
    public Brush NoneBrush { get; set; }
    public Brush ReadOnlyBrush { get; set; }
    public Brush RequiredBrush { get; set; }

    public override Brush Convert(ItemViewMode input, object parameter)
    {
      switch (input)
      {
        case ItemViewMode.None:
          return NoneBrush;
        case ItemViewMode.ReadOnly:
          return ReadOnlyBrush;
        case ItemViewMode.Required:
          return RequiredBrush;
        default:
          // Any value outside the three named modes throws instead of returning a brush.
          throw new InvalidOperationException();
      }
    }
  }
}
