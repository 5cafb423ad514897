/*
 * Suggests the serial port names found on the machine for a string property, while still accepting
 * any name typed in.
 */
using System.ComponentModel;
using System.IO.Ports;

namespace Meldatec.McuFusion.Common.ComponentModel
{
    public class SerialPortNameTypeConverter : StringConverter
    {
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(SerialPort.GetPortNames());
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            // False lets a port not listed right now be entered.
            return false;
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }
    }
}
