using System;
using System.Collections.Generic;
using System.Linq;

namespace Meldatec.McuFusion.Common
{
    /// <summary>
    /// Provides a base class which contains general information about device.
    /// </summary>
    [Serializable]
    [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public abstract class DeviceInfo
    {
        /// <summary>
        /// Gets an unique device identifier for the vendor.
        /// </summary>
        public abstract string Vendor { get; }

        /// <summary>
        /// Gets an unique device identifier within the vendor's devices.
        /// </summary>
        public abstract string Model { get; }

        /// <summary>
        /// Gets a string representation of the device.
        /// </summary>
        [System.ComponentModel.ReadOnly(true)]
        public virtual string Description { get; protected set; }

        /// <summary>
        /// Gets a collection of device's memory classes.
        /// </summary>
        public abstract IList<MemoryClassInfo> Memory { get; }

        /// <inheritdoc />
        public sealed override bool Equals(object obj)
        {
            // Identity is Vendor plus Model, ignoring case, so "ab"/"X1" equals "AB"/"x1";
            // Description and Memory play no part.
            DeviceInfo oi = obj as DeviceInfo;

            if (oi == null)
                return false;

            StringComparer comparer = StringComparer.InvariantCultureIgnoreCase;
            return comparer.Compare(this.Vendor, oi.Vendor) == 0 &&
                   comparer.Compare(this.Model, oi.Model) == 0;
        }

        /// <inheritdoc />
        public sealed override int GetHashCode()
        {
            // Upper-casing both parts keeps hashes equal wherever Equals holds; both members are
            // sealed so subclasses cannot split them.
            return Vendor.ToUpperInvariant().GetHashCode() * 37 + Model.ToUpperInvariant().GetHashCode();
        }

        /// <summary>
        /// Gets a device's memory class using its name.
        /// </summary>
        /// <param name="name">Memory class name.</param>
        /// <returns><see cref="MemoryClassInfo"/> instance or null if memory class not found.</returns>
        public virtual MemoryClassInfo GetMemory(string name)
        {
            // The match is exact and case-sensitive. With duplicate names the first entry wins,
            // and null comes back when none matches.
            return Memory.FirstOrDefault(m => m.Name == name);
        }
    }
}
