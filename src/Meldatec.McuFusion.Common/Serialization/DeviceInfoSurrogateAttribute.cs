using System;

namespace Meldatec.McuFusion.Common.Serialization
{
    /// <summary>
    /// Specifies that this device info object uses the specified surrogate.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public sealed class DeviceInfoSurrogateAttribute : Attribute
    {
        private readonly Type surrogateType;

        /// <summary>
        /// The type is not checked here. It must implement IBuilder of the device info type; null
        /// means no surrogate.
        /// </summary>
        public DeviceInfoSurrogateAttribute(Type surrogateType)
        {
            this.surrogateType = surrogateType;
        }

        public Type SurrogateType
        {
            get { return surrogateType; }
        }
    }
}
