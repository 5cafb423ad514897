/*
 * Deserializes a JSON array from the stream into a List of the given device info or surrogate
 * type, skipping JSON properties that type lacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Meldatec.McuFusion.Common.Serialization
{
    public class JsonDeviceInfoListReader<TDeviceInfo> : DeviceInfoListReader<TDeviceInfo>
        where TDeviceInfo : DeviceInfo
    {
        protected override IEnumerable DoReadList(Stream input, Type type) 
        {
            Type t = typeof(List<>).MakeGenericType(new Type[] { type });
            // Disposing the reader also closes the input stream; the returned list has been fully
            // read before that happens.
            using (StreamReader sr = new StreamReader(input))
            {
                JsonSerializer serializer = new JsonSerializer
                {
                    MissingMemberHandling = MissingMemberHandling.Ignore
                };
                return serializer.Deserialize(sr, t) as IEnumerable;
            }
        }
    }
}
