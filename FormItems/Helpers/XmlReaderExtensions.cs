/*
 * Attribute readers for XmlReader: an optional bool and a required int.
 */
using System.Xml;

namespace FormItems.Helpers
{
    public static class XmlReaderExtensions
    {
        /// <summary>
        /// Returns null when the attribute is missing or empty; other text that bool.Parse rejects,
        /// such as "yes", throws.
        /// </summary>
        public static bool? GetBoolAttribute(this XmlReader reader, string name)
        {
            var stringValue = reader.GetAttribute(name);
            if (string.IsNullOrEmpty(stringValue))
                return null;
            return bool.Parse(stringValue);
        }

        /// <summary>
        /// A missing attribute reaches int.Parse as null and throws, so callers use this only for
        /// attributes that must be present.
        /// </summary>
        public static int GetIntAttribute(this XmlReader reader, string name)
        {
            return int.Parse(reader.GetAttribute(name));
        }
    }
}
