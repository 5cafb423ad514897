using System;
using System.Collections.Generic;

namespace Meldatec.McuFusion.Common
{
    /// <summary>
    /// Provides a base class for programmer-related information.
    /// </summary>
    [Serializable]
    [System.ComponentModel.TypeConverter(typeof (ComponentModel.ProgrammerInfoConverter))]
    public abstract class ProgrammerInfo : BaseInfo
    {
        /// <summary>
        /// Gets a collection of the devices the programmer supports.
        /// </summary>
        public abstract IList<DeviceInfo> SupportedMicrocontrollers { get; }

        /// <summary>
        /// Creates a programmer of the specified device working through the specified adapter.
        /// </summary>
        public abstract IProgrammer CreateProgrammer(DeviceInfo mcu, IHardwareAdapter adapter);

        /// <summary>
        /// Determines whether the programmer can work through adapters described by the specified info.
        /// </summary>
        public abstract bool Supports(HardwareAdapterInfo hardwareAdapter);
    }
}
