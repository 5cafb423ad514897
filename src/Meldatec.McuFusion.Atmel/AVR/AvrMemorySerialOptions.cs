/*
 * Immutable serial programming settings: the page size and the delays that the SPI programmer
 * passes to WaitHelper.Wait after writes.
 */
namespace Meldatec.McuFusion.Atmel.AVR {
    using Meldatec.McuFusion.Common;
    using System;

    [Serializable]
    public class AvrMemorySerialOptions {
        protected AvrMemorySerialOptions() {
        }

        public AvrMemorySerialOptions(int pageSize, int writeDelay, int eraseDelay) {
            // The checks run before any assignment, so a page size of zero or less, or a negative
            // delay, fails before the object is filled.
            Assert.Greater(pageSize, "pageSize", 0);
            Assert.GreaterOrEqual(writeDelay, "writeDelay", 0);
            Assert.GreaterOrEqual(eraseDelay, "eraseDelay", 0);
            this.PageSize = pageSize;
            this.WriteDelay = writeDelay;
            this.EraseDelay = eraseDelay;
        }

        public int PageSize { get; private set; }

        public int WriteDelay { get; private set; }

        public int EraseDelay { get; private set; }
    }
}
