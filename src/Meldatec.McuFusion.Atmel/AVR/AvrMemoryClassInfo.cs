/*
 * Holds the AVR-specific settings of one memory class, its serial and parallel page options, on
 * top of the shared MemoryClassInfo fields. The surrogate gathers the same values as settable
 * properties and passes them to the constructor in its parameter order.
 */
namespace Meldatec.McuFusion.Atmel.AVR {
    using System;
    using Meldatec.McuFusion.Common;

    public class AvrMemoryClassInfoSurrogate : MemoryClassInfoSurrogateBase<AvrMemoryClassInfo> {
        protected override AvrMemoryClassInfo CreateInstance() {
            return new AvrMemoryClassInfo(
                this.Name, this.MemorySize, this.EmptyValue, this.ParallelOptions, this.SerialOptions, this.CanRead, this.CanWrite, this.CanErase);
        }

        public AvrMemorySerialOptions SerialOptions { get; set; }

        public AvrMemoryParallelOptions ParallelOptions { get; set; }
    }

    [Serializable]
    public class AvrMemoryClassInfo : MemoryClassInfo {
        /// <summary>
        /// The base receives the fixed value 1 after memorySize; the read, write and erase flags
        /// pass through unchanged.
        /// </summary>
        public AvrMemoryClassInfo(string name, int memorySize, byte emptyValue, AvrMemoryParallelOptions parallelOptions, AvrMemorySerialOptions serialOptions, bool canRead, bool canWrite, bool canErase)
            : base(name, memorySize, 1, emptyValue, canRead, canWrite, canErase) {
            this.SerialOptions = serialOptions;
            this.ParallelOption = parallelOptions;
        }

        public AvrMemorySerialOptions SerialOptions { get; private set; }

        public AvrMemoryParallelOptions ParallelOption { get; private set; }
    }
}
