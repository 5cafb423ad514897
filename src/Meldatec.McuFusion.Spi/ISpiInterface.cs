using System;
using Meldatec.McuFusion.Common;

namespace Meldatec.McuFusion.Spi {
    /// <summary>
    /// Generic interface of Spi interfaces.
    /// </summary>
    public interface ISpiInterface : IHardwareInterface, IDisposable {
        /// <summary>
        /// Gets or sets the value of SCK pin.
        /// </summary>
        /// <value>The SCK pin value.</value>
        bool Sck { get; set; }

        /// <summary>
        /// Gets  the value of MISO pin.
        /// </summary>
        /// <value>The MISO pin value.</value>
        bool Miso { get; }

        /// <summary>
        /// Gets or sets the value of MOSI pin.
        /// </summary>
        /// <value>The MOSI pin value.</value>
        bool Mosi { get; set; }

        /// <summary>
        /// Gets or sets the value of RESET pin.
        /// </summary>
        /// <value>The RESET pin value.</value>
        bool Reset { get; set; }

        /// <summary>
        /// Invert the logical level of output signal on SCK pin (inverter).
        /// </summary>
        /// <value><c>true</c> if SCK signal should be inverted; otherwise, <c>false</c>.</value>
        bool InvertSck { get; set; }

        /// <summary>
        /// Invert the logical level of input signal on MISO pin (inverter).
        /// </summary>
        /// <value><c>true</c> if MISO signal should be inverted; otherwise, <c>false</c>.</value>
        bool InvertMiso { get; set; }

        /// <summary>
        /// Invert the logical level of output signal on MOSI pin (inverter).
        /// </summary>
        /// <value><c>true</c> if MOSI signal should be inverted; otherwise, <c>false</c>.</value>
        bool InvertMosi { get; set; }

        /// <summary>
        /// Invert the logical level of output signal on RESET pin (inverter).
        /// </summary>
        /// <value><c>true</c> if RESET signal should be inverted; otherwise, <c>false</c>.</value>
        bool InvertReset { get; set; }
    }
}
