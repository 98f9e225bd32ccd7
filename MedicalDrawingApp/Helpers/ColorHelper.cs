/*
 * Finds the public static property of Colors with exactly the given name and returns its colour;
 * an unmatched name throws NullReferenceException.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Media;

namespace MedicalDrawingApp.Helpers
{
    public static class ColorHelper
    {
        public static Color FromName(string colorName)
        {
            var type = typeof(Colors);

            return (Color)type.GetProperties(BindingFlags.Static | BindingFlags.Public).SingleOrDefault(x => x.Name == colorName).GetValue(null, null);
        }
    }
}
