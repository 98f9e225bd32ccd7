namespace MedicalDrawingApp.Helpers
{
    /// <summary>
    /// The tools the user draws with; saved by name with each drawing.
    /// </summary>
    public enum DrawingTool
    {
        None,
        Pen,
        Line,
        DashedLine,
        Rectangle,
        DashedRectangle,
        Ellipse,
        DashedEllipse,
        Arrow,
        ArrowOutline,
        Star,
        Image
    }
}
