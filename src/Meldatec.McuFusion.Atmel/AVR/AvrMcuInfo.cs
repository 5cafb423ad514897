/*
 * Describes an Atmel AVR device for the programmer: its model name, its signature bytes and its
 * list of memory classes. AvrMcuInfoSurrogate, named in the class attribute, is the builder that
 * serialization fills through settable properties and then turns into an immutable AvrMcuInfo
 * through CreateInstance.
 */
namespace Meldatec.McuFusion.Atmel.AVR {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Collections.ObjectModel;
    using Meldatec.McuFusion.Common;
    using Meldatec.McuFusion.Common.Serialization;

    [DeviceInfoSurrogate(typeof(AvrMcuInfoSurrogate))]
    [Serializable]
    public class AvrMcuInfo : DeviceInfo {
        private readonly string model;
        private readonly IList<MemoryClassInfo> memory;
        private readonly byte[] modelCode;

        /// <summary>
        /// Internal, so code outside this assembly gets instances through the surrogate; the memory
        /// array is exposed only through a read-only wrapper.
        /// </summary>
        internal AvrMcuInfo(string model, byte[] modelCode, params MemoryClassInfo[] memory) {
            this.model = model;
            this.modelCode = modelCode;
            this.memory = new ReadOnlyCollection<MemoryClassInfo>(memory);
        }

        public sealed override string Vendor {
            get { return "Atmel"; }
        }

        public sealed override string Model {
            get { return this.model; }
        }

        public override IList<MemoryClassInfo> Memory {
            get { return this.memory; }
        }

        /// <summary>
        /// The three signature bytes the device answers to the read signature instruction.
        /// </summary>
        public IList<byte> ModelCode {
            get { return this.modelCode; }
        }
    }

    public class AvrMcuInfoSurrogate : BuilderBase<AvrMcuInfo> {
        /// <summary>
        /// ModelCode and Memory must be set before building, since ToArray and Select run on them
        /// directly; memory surrogates are built in list order.
        /// </summary>
        protected override AvrMcuInfo CreateInstance() {
            return new AvrMcuInfo(
                this.Model, 
                this.ModelCode.ToArray(), 
                this.Memory.Select(s => s.Build()).ToArray());
        }

        public string Model { get; set; }

        public IList<byte> ModelCode { get; set; }

        public IList<AvrMemoryClassInfoSurrogate> Memory { get; set; }
    }
}
