/*
 * Wraps a single size value, with shared Large, Medium and Small presets of 48, 18 and 6.
 */
namespace MedicalDrawingApp.Models
{
    public class ItemSize
    {
        public double Size { get; private set; }
        public ItemSize(double size)
        {
            Size = size;
        }

        public static ItemSize Large = new ItemSize(48);
        public static ItemSize Medium = new ItemSize(18);
        public static ItemSize Small = new ItemSize(6);
    }
}
