/*
 * XAML markup extension that supplies all values of an enum type, sorted by underlying value; a
 * non-enum type throws when the value is requested.
 */
using System;
using System.Windows.Markup;

namespace TordaVex.Helpers
{
    class EnumValuesExtension : MarkupExtension
    {
        public EnumValuesExtension(Type enumType)
        {
            EnumType = enumType;
        }

        public Type EnumType { get; }


        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (!EnumType.IsEnum)
                throw new Exception("Type must be an Enum");

            return Enum.GetValues(EnumType);
        }
    }
}
