/*
 * Turns an XML form-field node into a read-only description of that field: text, font, position,
 * size and editable, required and new-group flags. FromXmlNode reads each value with GetTagValue,
 * then parses the booleans, integers and the ItemType name.
 */
using System.Xml;
using MedicalDrawingApp.Extentions;

namespace MedicalDrawingApp.Models
{
    public class XmlItem
    {
        public string Name { get; private set; }

        public string Notes { get; private set; }

        public ItemType Type { get; private set; }

        public string Value { get; private set; }

        public bool IsEditable { get; private set; }

        public string FontFamily { get; private set; }

        public int XPosition { get; private set; }

        /// <summary>
        /// YPosition alone has a public setter, so it can be changed after the item is created.
        /// </summary>
        public int YPosition { get; set; }

        public int Width { get; private set; }

        public int Height { get; private set; }
        public bool IsRequired { get; private set; }

        public string Question { get; private set; }

        public string Tip { get; private set; }

        public bool NewGroup { get; private set; }

        /// <summary>
        /// bool.Parse accepts only True/False in any casing and int.Parse only whole numbers, so
        /// "yes" or "12.5" throws and no item is returned. Enum.Parse here is case-sensitive and
        /// rejects unknown type names.
        /// </summary>
        public static XmlItem FromXmlNode(XmlNode node)
        {
            var item = new XmlItem
            {
                Name = node.GetTagValue("Name"),
                Notes = node.GetTagValue("Notes"),
                Value = node.GetTagValue("Value"),
                IsEditable = bool.Parse(node.GetTagValue("Editable")),
                FontFamily = node.GetTagValue("Font"),
                XPosition = int.Parse(node.GetTagValue("Xpos")),
                YPosition = int.Parse(node.GetTagValue("Ypos")),
                Width = int.Parse(node.GetTagValue("Width")),
                Height = int.Parse(node.GetTagValue("Height")),
                IsRequired = bool.Parse(node.GetTagValue("Required")),
                Question = node.GetTagValue("Question"),
                Tip = node.GetTagValue("Tip"),
                NewGroup = bool.Parse(node.GetTagValue("NewGroup"))
            };

            var type = node.GetTagValue("Type");
            item.Type = (ItemType)System.Enum.Parse(typeof(ItemType), type);

            return item;
        }
    }
}
