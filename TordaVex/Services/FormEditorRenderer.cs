using FormItems.Render;
using System.Windows.Controls;

namespace TordaVex.Services
{
    /// <summary>
    /// Renders a form's items onto the editor's canvas, where they stay editable.
    /// </summary>
    public class FormEditorRenderer : FormRenderer
    {
        public FormEditorRenderer(Canvas targetCanvas, string formXmlFilePath)
            : base(targetCanvas, formXmlFilePath)
        {
        }
    }
}
