/*
 * Immutable page size for parallel programming; the protected constructor leaves PageSize at zero.
 */
namespace Meldatec.McuFusion.Atmel.AVR {
    using Meldatec.McuFusion.Common;
    using System;

    [Serializable]
    public class AvrMemoryParallelOptions {
        protected AvrMemoryParallelOptions() {
        }

        public AvrMemoryParallelOptions(int pageSize) {
            this.PageSize = pageSize;
        }

        public int PageSize { get; private set; }
    }
}
