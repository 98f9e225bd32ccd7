using System;
using System.Windows.Media;
using System.Xml;

namespace MedicalDrawingApp.Extentions
{
    public static class XmlNodeExtensions
    {
        /// <summary>
        /// Reads an attribute as T: a colour from "#RRGGBB" or a name, an enum by name, anything
        /// else as its text converts. A missing attribute throws.
        /// </summary>
        public static T GetAttributeValue<T>(this XmlNode node, string name)
        {
            var value = node.Attributes[name].Value;
            if (typeof(T) == typeof(Color))
                return (T)ColorConverter.ConvertFromString(value);
            if (typeof(T).IsEnum)
                return (T)Enum.Parse(typeof(T), value);
            return (T)Convert.ChangeType(value, typeof(T));
        }
    }
}
