/*
 * Lets an enum be shown and entered as text, using each member's Description attribute where one
 * is set and its name otherwise; for example a member Fast marked "High speed" displays as "High
 * speed", and both "High speed" and "Fast" convert back to Fast.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Globalization;

namespace Meldatec.McuFusion.Common.ComponentModel
{
    public class EnumTypeConverter : EnumConverter
    {
        Type enumType;

        public EnumTypeConverter(Type type) : base(type)
        {
            enumType = type;
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destType)
        {
            return destType == typeof(String);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destType)
        {
            // A value that names no single member, such as combined flags or an undefined number,
            // is shown as the enum formats it.
            string name = Enum.GetName(enumType, value);
            if (name == null)
                return value.ToString();
            // GetName returned a declared member name, so the field of that name exists.
            FieldInfo fi = enumType.GetField(name);
            DescriptionAttribute dna = (DescriptionAttribute)Attribute.GetCustomAttribute(fi, typeof(DescriptionAttribute));

            if (dna != null)
                return dna.Description;
            else
                return value.ToString();
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type srcType)
        {
            return srcType == typeof(String);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // The first field whose description equals the text exactly, case included, wins; the
            // value is cast to string, so any other input type throws.
            foreach (FieldInfo fi in enumType.GetFields())
            {
                DescriptionAttribute dna = (DescriptionAttribute)Attribute.GetCustomAttribute(fi, typeof(DescriptionAttribute));
                if ((dna != null) && ((string)value == dna.Description))
                    return Enum.Parse(enumType, fi.Name);
            }

            // No description matched, so the text is parsed as a member name, and text that names
            // no member makes Enum.Parse throw.
            return Enum.Parse(enumType, (string)value);
        }
    }

}
