using System;
using System.ComponentModel;

namespace PrivaLio
{
    /// <summary>
    /// Display text of enum values: the value's Description attribute, or else its name.
    /// </summary>
    public static class EnumHelper
    {
        public static string GetText(Enum value)
        {
            System.Reflection.FieldInfo field = value.GetType().GetField(value.ToString());
            DescriptionAttribute description = field == null ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return description != null ? description.Description : value.ToString();
        }
    }
}
