using System;
using System.ComponentModel;
using System.Globalization;

namespace Meldatec.McuFusion.Common.ComponentModel
{
    /// <summary>
    /// Provides a type converter to convert <see cref="HardwareAdapterInfo"/> objects to and
    /// from various other representations.
    /// </summary>
    /// <remarks>This converter overrides the standard conversion behavior of the v
    /// ExpandableObjectConverter class, by forcing string representation of the control.</remarks>
    internal class HardwareAdapterInfoConverter : ExpandableObjectConverter
    {
        /// <summary>
        /// Every string conversion gives this fixed label whatever the instance holds; other
        /// destination types still go to ExpandableObjectConverter.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
                return "(Protocol Adapter Info)";
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
