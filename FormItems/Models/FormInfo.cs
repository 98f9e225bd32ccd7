/*
 * Read-only settings from the form's root element: version and the drawing and text flags.
 * FormRenderer fills them from the file and FormXmlSerializer writes them back.
 */
namespace FormItems.Models
{
    public class FormInfo
    {
        public bool IsDrawingEnabled { get; private set; }
        public bool IsTextEnabled { get; private set; }
        public string Version { get; private set; }

        public FormInfo(string version, bool drawingEnabled, bool textEnabled)
        {
            IsDrawingEnabled = drawingEnabled;
            IsTextEnabled = textEnabled;
            Version = version;
        }
    }
}
