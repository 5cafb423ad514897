using System;
using System.Collections.Generic;

namespace Meldatec.McuFusion.Common
{
    /// <summary>
    /// Provides a base class for hardware adapter-related information.
    /// </summary>
    [Serializable]
    [System.ComponentModel.TypeConverter(typeof (ComponentModel.HardwareAdapterInfoConverter))]
    public abstract class HardwareAdapterInfo : BaseInfo
    {
        /// <summary>
        /// Determines whether hardware adapter instances produced by this object supports the specified hardware interface instance.
        /// </summary>
        /// <param name="hardwareInterface">A hardware interface to test.</param>
        /// <returns>True if hardware adapter instance supports the interface, false if not.</returns>
        public abstract bool Supports(HardwareInterfaceInfo hardwareInterface);

        /// <summary>
        /// Creates hardware adapter instance for the specified hardware interface.
        /// </summary>
        /// <param name="hardwareInterface">A hardware interface instance to use for communication with a device.</param>
        /// <returns>Hardware adapter instance.</returns>
        public abstract IHardwareAdapter CreateAdapter(IHardwareInterface hardwareInterface);

        /// <summary>
        /// Gets a collection of hardware adapter interfaces the instances of the adapter implement.
        /// </summary>
        protected abstract IList<Type> ImplementedInterfaces { get; }

        /// <summary>
        /// Determines whether the hardware adapter implements the specified interface.
        /// </summary>
        /// <typeparam name="T">A hardware adapter to test.</typeparam>
        /// <returns>True if hardware adapter implements the interface, false if not.</returns>
        public bool Implements<T>() where T : IHardwareAdapter
        {
            // A listed type counts when it is T or derives from or implements T, so asking for a
            // base adapter interface finds derived ones.
            foreach (Type type in ImplementedInterfaces)
                if (typeof (T).IsAssignableFrom(type))
                    return true;
            // An empty ImplementedInterfaces list always gives false.
            return false;
        }
    }
}
