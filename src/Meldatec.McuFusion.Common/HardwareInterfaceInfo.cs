using System;
using System.Collections.Generic;

namespace Meldatec.McuFusion.Common
{
    /// <summary>
    /// Provides a base class for hardware interface-related information.
    /// </summary>
    [Serializable]
    [System.ComponentModel.TypeConverter(typeof (ComponentModel.HardwareInterfaceInfoConverter))]
    public abstract class HardwareInterfaceInfo : BaseInfo
    {
        /// <summary>
        /// Creates hardware interface instance.
        /// </summary>
        /// <returns>Hardware interface object.</returns>
        public abstract IHardwareInterface CreateInterface();

        /// <summary>
        /// Gets a collection of hardware interface interfaces the instances of the interface implement.
        /// </summary>
        protected abstract IList<Type> ImplementedInterfaces { get; }

        /// <summary>
        /// Determines whether the hardware interface implements the specified interface.
        /// </summary>
        /// <typeparam name="T">A hardware interface to test.</typeparam>
        /// <returns>True if hardware interface implements the interface, false if not.</returns>
        public bool Implements<T>() where T : IHardwareInterface
        {
            // A listed type counts when it is T or derives from or implements T, so asking for a
            // base interface matches derived ones.
            foreach (Type type in ImplementedInterfaces)
                if (typeof (T).IsAssignableFrom(type))
                    return true;
            // With no listed types the result is always false.
            return false;
        }
    }
}
