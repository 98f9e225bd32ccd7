/*
 * Records an InkCanvas editing mode and a custom-cursor flag together, both fixed at construction
 * and read-only afterwards.
 */
using System.Windows.Controls;

namespace MedicalDrawingApp.Helpers
{
    public class EraserSavedState
    {
        public EraserSavedState(InkCanvasEditingMode editMode, bool useCustomCursor)
        {
            EditMode = editMode;
            UseCustomCursor = useCustomCursor;
        }

        public InkCanvasEditingMode EditMode { get; }

        public bool UseCustomCursor { get; }
    }
}
