/*
 * Turns an enum value into the text of its DescriptionAttribute, and falls back to the value's
 * name when that field has no such attribute.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace TordaVex.Converters
{
    class ObjectToDescriptionConverter : OneWayConverter<object, string>
    {
        public override string Convert(object input, object parameter)
        {
            // Only enums are handled: non-enum input throws a plain Exception, and null input
            // fails at GetType.
            if (input.GetType().IsEnum)
            {
                Type type = input.GetType();
                // The enum's name from ToString is used to find its declaring field, because that
                // field carries the attribute.
                FieldInfo field = type.GetField(input.ToString());

                object[] attributes = field.GetCustomAttributes(typeof(DescriptionAttribute), false);

                if (attributes != null && attributes.Length > 0)
                {
                    DescriptionAttribute descriptionAttribute = (DescriptionAttribute)attributes[0];
                  
                    return descriptionAttribute.Description;
                }
                else
                {
                    return input.ToString();
                }
            }
            else
                throw new Exception();
        }
    }
}
