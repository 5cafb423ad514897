/*
 * Describes the AVR SPI programmer to the host: its name and description, the device list loaded
 * from a JSON file, the adapters it works with, and a factory that checks argument types and
 * creates an AvrSpiProgrammer bound to this info.
 */
namespace Meldatec.McuFusion.Atmel.AVR {
    using Meldatec.McuFusion.Common;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Meldatec.McuFusion.Common.Serialization;
    using System.Reflection;
    using System.IO;
    using Meldatec.McuFusion.Spi;
    using System.Reflection.Emit;
    using System.Xml.Serialization;
    using Meldatec.McuFusion.Common.Utils;

    [Serializable]
    public class AvrSpiProgrammerInfo : ProgrammerInfo {
        public override string Name {
            get { return "AVR Bitbang SPI Programmer"; }
        }

        public override string Description {
            get { return "Algorithm Builder compatible AVR bitbang SPI programmer"; }
        }

        public override IList<DeviceInfo> SupportedMicrocontrollers {
            get {
                var reader = new JsonDeviceInfoListReader<AvrMcuInfo>();
                // The file is read again on every access, from "Atmel.AVR.json" in the folder of
                // the executing assembly's first module, and a new list sorted by model name is
                // returned.
                var assemblyDir = Path.GetDirectoryName(
                    Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
                var path = Path.Combine(assemblyDir, "Atmel.AVR.json");
                return reader.ReadList(path).Cast<DeviceInfo>().OrderBy(d => d.Model).ToList();
            }
        }

        public override IProgrammer CreateProgrammer(DeviceInfo mcu, IHardwareAdapter adapter) {
            // The null and type checks run before the casts, so a wrong argument fails at an
            // assert rather than at a cast.
            Assert.NotNull(mcu, "mcu");
            Assert.NotNull(adapter, "adapter");
            Assert.OfType<AvrMcuInfo>(mcu, "mcu");
            Assert.OfType<ISpiAdapter>(adapter, "adapter");
            return new AvrSpiProgrammer((AvrMcuInfo)mcu, this, (ISpiAdapter)adapter);
        }

        public override bool Supports(HardwareAdapterInfo hardwareAdapter) {
            return hardwareAdapter.Implements<ISpiAdapter>();
        }
    }
}
