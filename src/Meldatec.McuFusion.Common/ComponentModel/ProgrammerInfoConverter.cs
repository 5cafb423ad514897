using System;
using System.Linq;
using System.ComponentModel;

namespace Meldatec.McuFusion.Common.ComponentModel
{
    /// <summary>
    /// Provides a type converter to convert <see cref="ProgrammerInfo"/> objects to and
    /// from various other representations.
    /// </summary>
    /// <remarks>This converter overrides the standard conversion behavior of the v
    /// ExpandableObjectConverter class, by forcing string representation of the control.</remarks>
    internal class ProgrammerInfoConverter : ExpandableObjectConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            // Every string conversion gives this fixed label whatever the instance holds; other
            // destination types still go to ExpandableObjectConverter.
            if (destinationType == typeof(string))
                return "(Programmer Info)";
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
