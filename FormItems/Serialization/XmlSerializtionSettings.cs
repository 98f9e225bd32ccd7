/*
 * Output formatting switches that FormXmlSerializer copies into the XmlWriterSettings it creates.
 */
namespace FormItems.Serialization
{
    public class XmlSerializtionSettings
    {
        public bool Indent { get; set; }

        public bool IncludeXmlDeclaration { get; set; }

        public bool NewLineOnAttributes { get; set; }
    }
}
