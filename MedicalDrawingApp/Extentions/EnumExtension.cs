/*
 * XAML markup extension that yields an Array holding every value of the given enum type.
 */
using System;
using System.Windows.Markup;

namespace MedicalDrawingApp.Extentions
{
    public class EnumExtension : MarkupExtension
    {
        public EnumExtension(Type enumType)
        {
            EnumType = enumType;
        }

        public Type EnumType { get; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // The enum check runs on each ProvideValue call, not in the constructor, so a wrong
            // type fails only when the markup is evaluated.
            if (!EnumType.IsEnum) throw new ArgumentOutOfRangeException("Type must be an Enum");
            return Enum.GetValues(EnumType);
        }
    }
}
