using System;
using System.ComponentModel;
using System.Linq;

namespace Meldatec.McuFusion.Common.ComponentModel
{
    /// <summary>
    /// Provides a type converter to convert objects to and
    /// from various other representations.
    /// </summary>
    /// <remarks>This converter overrides the standard conversion behavior of the
    /// ExpandableObjectConverter class, by forcing string representation of the object.</remarks>
    internal class HardwareInterfaceInfoConverter : ExpandableObjectConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            // Every string conversion gives this fixed label whatever the instance holds; other
            // destination types still go to ExpandableObjectConverter.
            if (destinationType == typeof(string))
                return "(Hardware Interface Info)";
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
