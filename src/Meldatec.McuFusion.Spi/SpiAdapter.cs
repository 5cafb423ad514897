using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Threading;
using Meldatec.McuFusion.Common;
using Meldatec.McuFusion.Common.Utils;

namespace Meldatec.McuFusion.Spi {
    /// <summary>Performs SPI bit-bang I/O.</summary>
    [Serializable]
    public class SpiAdapter : ISpiAdapter {
        private readonly ISpiInterface spi;
        private readonly HardwareAdapterInfo info;
        private int microseconds = 200;

        /// <summary>
        /// Initializes a new instance of the <see cref="SpiAdapter"/> class.
        /// </summary>
        /// <param name="spi">The SPI interface.</param>
        /// <param name="info">The info.</param>
        public SpiAdapter(ISpiInterface spi, SpiAdapterInfo info) {
            Assert.NotNull(spi, "spi");
            this.spi = spi;
            this.info = info;
        }

        /// <summary>
        /// Performs the SPI I/O: supplying input and returning output.
        /// </summary>
        /// <param name="input">The input sequence of bytes.</param>
        /// <returns>The output sequence of bytes.</returns>
        public IList<byte> PerformIO(IList<byte> input) {
            // Requires at least one byte, so the bit array is never empty.
            Assert.NotNullOrEmpty(input, "input");

            // Bytes are reversed before packing because BitArray numbers bits LSB first. For input
            // {0xA0, 0x05}, the packed order is {0x05, 0xA0}, so index 15 is bit 7 of 0xA0.
            // Walking downward therefore sends the first byte MSB first.
            var inputBits = PrepareInputArray(input);
            var outputBits = new Stack<bool>(inputBits.Length);
            spi.Sck = false;
            var oldMode = GCSettings.LatencyMode;
            // This marks the finally as a constrained region, so the previous GC latency mode is
            // restored even on asynchronous failures.
            RuntimeHelpers.PrepareConstrainedRegions();
            try {
                // Low latency mode limits full collections, which would otherwise stretch
                // individual bit periods.
                GCSettings.LatencyMode = GCLatencyMode.LowLatency;
                for (var i = inputBits.Length - 1; i >= 0; i--) {
                    WaitHelper.Wait(microseconds);
                    // MISO is sampled before the next MOSI bit is set and clocked, capturing the
                    // level present after the previous pulse.
                    var miso = spi.Miso;
                    spi.Mosi = inputBits[i];
                    ToggleSCK();
                    outputBits.Push(miso);
                }
            } finally {
                GCSettings.LatencyMode = oldMode;
            }
            // Stack.ToArray returns the last sampled bit first, giving the same reversed layout as
            // the input. Array.Reverse then restores the original byte order, so output byte k
            // pairs with input byte k.
            return PrepareOutputArray(new BitArray(outputBits.ToArray()));
        }

        /// <summary>
        /// Gets or sets the delay between SCK pulses, in microseconds.
        /// </summary>
        /// <value>The delay, in microseconds.</value>
        [DisplayName("Delay, us")]
        [Description("Delay between SCK pulses in microseconds.")]
        public int Delay {
            get { return microseconds; }
            set { microseconds = value; }
        }

        private BitArray PrepareInputArray(IList<byte> input) {
            var bytes = new byte[input.Count];
            for (var i = bytes.Length - 1; i >= 0; i--)
                bytes[i] = input[bytes.Length - 1 - i];
            return new BitArray(bytes);
        }

        private IList<byte> PrepareOutputArray(BitArray output) {
            // Rounds up to whole bytes; 16 bits gives 2 bytes. The input is always whole bytes, so
            // nothing is padded.
            var bytes = new byte[(output.Length + 7) / 8];
            output.CopyTo(bytes, 0);
            Array.Reverse(bytes);
            return bytes;
        }

        private void ToggleSCK() {
            // One pulse is a rising then falling edge, leaving SCK low between bits with no delay
            // inside the pulse.
            spi.Sck = true;
            spi.Sck = false;
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose() {
            Close();
        }

        /// <summary>
        /// Gets the <see cref="T:Meldatec.McuFusion.Common.HardwareAdapterInfo"/> that describes this IHardwareAdapter.
        /// </summary>
        /// <value>The info.</value>
        public HardwareAdapterInfo Info {
            get { return info; }
        }

        /// <summary>
        /// Opens this instance.
        /// </summary>
        public void Open() {
            spi.Open();
            // SCK is driven low before RESET is asserted and released, so no stray clock edge
            // occurs around the reset.
            spi.Sck = false;
            spi.Reset = false;
            // The pulse width comes from spin iterations, so its duration depends on CPU speed
            // rather than on Delay.
            Thread.SpinWait(1000000);
            spi.Reset = true;
        }

        /// <summary>
        /// Closes this instance.
        /// </summary>
        public void Close() {
            spi.Close();
        }
    }
}
