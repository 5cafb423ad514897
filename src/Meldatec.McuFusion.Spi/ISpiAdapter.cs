using System;
using System.Collections.Generic;
using Meldatec.McuFusion.Common;

namespace Meldatec.McuFusion.Spi {
    /// <summary>
    /// Represents a generic interface of SPI adapters.
    /// </summary>
    public interface ISpiAdapter : IHardwareAdapter, IDisposable {
        /// <summary>
        /// Performs an input/output operation, i. e. sends a sequence of bytes over SPI and returns its response.
        /// </summary>
        /// <param name="input">The input sequence of bytes.</param>
        /// <returns>The output sequence of bytes.</returns>
        IList<byte> PerformIO(IList<byte> input);
    }
}
