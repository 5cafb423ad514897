using System.Collections.Generic;
using System.IO;

namespace Meldatec.McuFusion.Common.Serialization
{
    /// <summary>
    /// Reads a list of device info objects from a file or a stream.
    /// </summary>
    /// <typeparam name="TDeviceInfo">Type of device info the reader works with.</typeparam>
    public interface IDeviceInfoListReader<TDeviceInfo>
        where TDeviceInfo : DeviceInfo
    {
        IEnumerable<TDeviceInfo> ReadList(string filename);

        IEnumerable<TDeviceInfo> ReadList(Stream input);
    }
}
