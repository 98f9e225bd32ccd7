/*
 * Contract for form item controls: setup for use or image printing, locating itself, tab order,
 * hit testing, value presence, cloning and width.
 */
namespace FormItems.Abstractions
{
    public interface IFormItem
    {
        void PrepareForActualUse();
        void PrepareForPrintingOnImage();
        void FindMe();
        int TabIndex { get; set; }
        bool IsHitTestVisible { get; set; }
        bool HasValue { get; }
        IFormItem Clone();
        double Width { get; set; }
    }
}
