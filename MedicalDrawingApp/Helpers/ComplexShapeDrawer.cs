/*
 * Stores the InkCanvas given at construction in a read-only field; BeginDrawArrow accepts a stroke
 * and a fill colour.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MedicalDrawingApp.Helpers
{
    public class ComplexShapeDrawer
    {
        private readonly InkCanvas _drawingCanvas;

        public ComplexShapeDrawer(InkCanvas canvas, Cursor onDrawingCursor)
        {
            _drawingCanvas = canvas;
        }

        public void BeginDrawArrow(Color stroke, Color fill)
        {
        }
    }
}
