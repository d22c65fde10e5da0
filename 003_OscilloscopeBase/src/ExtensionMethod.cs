/*
 * Returns the text of an enum value's DescriptionAttribute, found by reflection on the field named
 * like the value, or the value's own name when it has no such attribute.
 */
using System;
using System.ComponentModel;
using System.Reflection;

static class ExtensionMethod
{
    public static string GetDescription(this System.Enum value)
    {
        FieldInfo fi = value.GetType().GetField(value.ToString());
        DescriptionAttribute[] attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
        return attributes.Length > 0 ? attributes[0].Description : value.ToString();
    }

}
