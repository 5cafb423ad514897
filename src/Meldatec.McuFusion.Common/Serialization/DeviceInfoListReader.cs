using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Meldatec.McuFusion.Common.Serialization
{
    /// <summary>
    /// Provides a base class for strongly-typed device info readers.
    /// </summary>
    /// <typeparam name="TDeviceInfo">Type of device info the reader works with.</typeparam>
    public abstract class DeviceInfoListReader<TDeviceInfo> : IDeviceInfoListReader<TDeviceInfo>
        where TDeviceInfo : DeviceInfo
    {
        #region IDeviceInfoListReader<TDeviceInfo> Members

        /// <inheritdoc />
        public IEnumerable<TDeviceInfo> ReadList(string filename)
        {
            // The file is closed on return, so DoReadList must have read all data before
            // returning.
            using (FileStream fs = File.OpenRead(filename))
                return ReadList(fs);
        }

        /// <inheritdoc />
        public IEnumerable<TDeviceInfo> ReadList(Stream input)
        {
            var surrogateType = GetSurrogateType();
            // Build runs lazily, once per enumeration, so enumerating twice gives new instances. A
            // surrogate not implementing IBuilder<TDeviceInfo> fails the cast during enumeration.
            if (surrogateType != null)
                return DoReadList(input, surrogateType).Cast<IBuilder<TDeviceInfo>>()
                    .Select(surrogate => surrogate.Build());
            else
                return DoReadList(input, typeof(TDeviceInfo)).Cast<TDeviceInfo>();
        }

        #endregion

        /// <summary>
        /// Performs actual deserialization.
        /// </summary>
        /// <param name="input">An stream to read the data from.</param>
        /// <param name="type">
        /// A type of device info object to deserialize the data into.
        /// Device info surrogate object is provided when the device info uses a surrogate.
        /// </param>
        /// <returns>A collection of device info objects.</returns>
        protected abstract IEnumerable DoReadList(Stream input, Type type);

        private Type GetSurrogateType()
        {
            // Only an attribute on TDeviceInfo itself counts; one on a base class is not seen.
            var attr = (from DeviceInfoSurrogateAttribute dia in
                            typeof (TDeviceInfo).GetCustomAttributes(typeof (DeviceInfoSurrogateAttribute), false)
                        select dia).FirstOrDefault();

            // An attribute holding a null type is treated as no surrogate.
            return attr != null ? attr.SurrogateType : null;
        }
    }
}
