using System.Windows;

namespace TordaVex.Models
{
    /// <summary>
    /// Position and size of an item, in the coordinates of whatever it was measured against.
    /// </summary>
    public class ItemAreaInfo
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }

        public Rect ToRect() => new Rect(X, Y, Width, Height);

        /// <summary>
        /// True when this area lies wholly within the given one.
        /// </summary>
        public bool IsInside(ItemAreaInfo area) => area.ToRect().Contains(ToRect());
    }
}
