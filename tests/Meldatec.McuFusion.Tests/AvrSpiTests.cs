/*
 * Tests the AVR bit-bang SPI programmer against a simulated chip. The helpers build a simulated
 * AVR, join a programmer to it through the SPI adapter and open it, and each test then writes or
 * reads through the shared TestFiles helpers. The tests cover the device list and its memory
 * options, paged and byte-wise EEPROM writes, both reliable reading modes, Open failing on a wrong
 * or silent chip, cancelling a read, and the unsupported erase. The last test checks the serial
 * SPI interface's pin mapping and its settings round trip. Open must succeed before any memory
 * operation, and each test builds and disposes its own programmer.
 */
using System;
using System.Linq;
using System.Reflection;
using System.IO;
using System.IO.Ports;
using System.Runtime.Serialization;
using Meldatec.McuFusion.Atmel.AVR;
using Meldatec.McuFusion.Common;
using Meldatec.McuFusion.Spi;
using Meldatec.McuFusion.Stubs;
using Xunit;
using Assert = Xunit.Assert;

namespace Meldatec.McuFusion.Tests
{
    public class AvrSpiTests
    {
        /// <summary>
        /// Joins the programmer to the chip as the program does, through the SPI bit-bang adapter.
        /// </summary>
        private static AvrSpiProgrammer Programmer(string model, ISpiInterface chip)
        {
            var info = new AvrSpiProgrammerInfo();
            // The adapter wraps the chip interface, and the programmer is then built on that
            // adapter, so the programmer reaches the chip only through it.
            var adapter = (SpiAdapter) new SpiAdapterInfo().CreateAdapter(chip);
            // Set before the programmer is built on this adapter; the command-line test passes the
            // same setting as Delay=0.
            adapter.Delay = 0;
            // First throws InvalidOperationException when no listed device has the model, so a
            // misspelt model fails here rather than in Open.
            return (AvrSpiProgrammer) info.CreateProgrammer(info.SupportedMicrocontrollers.First(d => d.Model == model), adapter);
        }

        private static SimulatedAvr Chip(string model)
        {
            var chip = (SimulatedAvr) new SimulatedAvrInterfaceInfo().CreateInterface();
            chip.Model = model;
            return chip;
        }

        private static AvrSpiProgrammer Open(string model)
        {
            // The chip is given the same model as the programmer, so Open is expected to accept
            // it; OpenFailsOnAnotherChipOrOnNoAnswer pairs two different models instead.
            var programmer = Programmer(model, Chip(model));
            programmer.Open();
            return programmer;
        }

        [Fact]
        public void DeviceListIsSortedAndCarriesTheSerialOptions()
        {
            var devices = new AvrSpiProgrammerInfo().SupportedMicrocontrollers.Cast<AvrMcuInfo>().ToList();

            // The order is ordinal: "ATmega328P" comes before "ATmega8" because '3' is less than
            // '8', and both come before "ATtiny2313" because 'm' is less than 't'.
            Assert.Equal(new[] { "ATmega328P", "ATmega8", "ATtiny2313" }, devices.Select(d => d.Model));
            var tiny = devices[2];
            Assert.Equal(new byte[] { 0x1E, 0x91, 0x0A }, tiny.ModelCode);
            var flash = (AvrMemoryClassInfo) tiny.GetMemory("Program Memory");
            var eeprom = (AvrMemoryClassInfo) tiny.GetMemory("EEPROM");
            // 2048 bytes in 32-byte pages makes 64 pages. CanErase is false here, which is why the
            // erase in CancelStopsAReadAndEraseIsNotSupported ends with NotSupportedException.
            Assert.Equal(new object[] { 2048, 32, 4500, 9000, (byte) 0xFF, true, true, false },
                new object[] { flash.MemorySize, flash.SerialOptions.PageSize, flash.SerialOptions.WriteDelay, flash.SerialOptions.EraseDelay,
                    flash.EmptyValue, flash.CanRead, flash.CanWrite, flash.CanErase });
            // 128 bytes of EEPROM in 4-byte pages makes 32 pages.
            Assert.Equal(new[] { 128, 4, 4000 }, new[] { eeprom.MemorySize, eeprom.SerialOptions.PageSize, eeprom.SerialOptions.WriteDelay });
            // A page size of 1 for the ATmega8 EEPROM goes with the later check that
            // PagedEepromProgramming stays false on that chip.
            Assert.Equal(1, ((AvrMemoryClassInfo) devices[1].GetMemory("EEPROM")).SerialOptions.PageSize);
        }

        [Fact]
        public void ProgramMemoryWrittenByPagesReadsBackWithTheRestEmpty()
        {
            using (var programmer = Open("ATtiny2313"))
            {
                var memory = programmer.Device.GetMemory("Program Memory");
                // 1000 bytes is 31 full 32-byte pages plus 8 bytes, so the last page is partial.
                // The stream also hands out at most 4 bytes per Read, so the programmer has to
                // gather each page over many reads.
                var image = TestFiles.Random(1000, 4);
                int progress;
                var written = TestFiles.Run(programmer, () => programmer.WriteMemoryAsync(new TrickleStream(image), memory), out progress);
                Assert.Null(written.Error);
                Assert.True(progress > 0);

                var read = TestFiles.Read(programmer, memory);
                // 2048 - 1000 = 1048 bytes past the image are expected to read back as the empty
                // value 0xFF.
                Assert.Equal(image.Concat(Enumerable.Repeat((byte) 0xFF, 1048)), read);
            }
        }

        [Fact]
        public void EepromIsWrittenByPagesOrByBytes()
        {
            using (var programmer = Open("ATtiny2313"))
            {
                programmer.ReliableReading = AvrSpiProgrammer.ReliableReadingMode.Disabled;
                var eeprom = programmer.Device.GetMemory("EEPROM");
                var paged = TestFiles.Random(128, 5);
                TestFiles.Write(programmer, eeprom, paged);
                Assert.Equal(paged, TestFiles.Read(programmer, eeprom));

                // Byte-wise mode writes only the 6 new bytes. The read back keeps the other 122
                // bytes from the paged write, so a short image leaves the rest of the EEPROM
                // unchanged.
                programmer.PagedEepromProgramming = false;
                var bytes = TestFiles.Random(6, 6);
                TestFiles.Write(programmer, eeprom, bytes);
                Assert.Equal(bytes.Concat(paged.Skip(6)), TestFiles.Read(programmer, eeprom));
            }

            using (var programmer = Open("ATmega8"))
            {
                programmer.ReliableReading = AvrSpiProgrammer.ReliableReadingMode.Disabled;
                programmer.PagedEepromProgramming = true;
                // Setting true is expected to read back false on the ATmega8, whose EEPROM page
                // size is 1.
                Assert.False(programmer.PagedEepromProgramming);
                var eeprom = programmer.Device.GetMemory("EEPROM");
                var bytes = TestFiles.Random(5, 7);
                TestFiles.Write(programmer, eeprom, bytes);
                // 5 written bytes plus 507 empty ones make 512 bytes. This is a fresh chip, so the
                // rest of its EEPROM is still 0xFF.
                Assert.Equal(bytes.Concat(Enumerable.Repeat((byte) 0xFF, 507)), TestFiles.Read(programmer, eeprom));
            }
        }

        [Fact]
        public void ReliableReadingModesReadTheSameImage()
        {
            using (var programmer = Open("ATtiny2313"))
            {
                var eeprom = programmer.Device.GetMemory("EEPROM");
                var image = TestFiles.Random(128, 8);
                TestFiles.Write(programmer, eeprom, image);

                programmer.ReliableReading = AvrSpiProgrammer.ReliableReadingMode.Disabled;
                Assert.Equal(image, TestFiles.Read(programmer, eeprom));
                // The same image must come back in FiveAttempts mode as in Disabled mode.
                programmer.ReliableReading = AvrSpiProgrammer.ReliableReadingMode.FiveAttempts;
                Assert.Equal(image, TestFiles.Read(programmer, eeprom));
            }
        }

        [Fact]
        public void OpenFailsOnAnotherChipOrOnNoAnswer()
        {
            // The simulated chip is an ATtiny2313 but the programmer expects an ATmega8, so Open
            // is expected to reject it with "Invalid device."
            using (var programmer = Programmer("ATmega8", Chip("ATtiny2313")))
            {
                var exception = Assert.Throws<InvalidOperationException>(() => programmer.Open());
                Assert.Equal("Invalid device.", exception.Message);
            }

            // With MISO always low the chip never answers, which Open is expected to report as
            // lost synchronization.
            using (var programmer = Programmer("ATmega8", new SilentChip()))
            {
                var exception = Assert.Throws<InvalidOperationException>(() => programmer.Open());
                Assert.Equal("Communication is out of synchronization.", exception.Message);
            }
        }

        [Fact]
        public void CancelStopsAReadAndEraseIsNotSupported()
        {
            using (var programmer = Open("ATtiny2313"))
            {
                var memory = programmer.Device.GetMemory("Program Memory");
                var output = new MemoryStream();
                // This handler cancels on the first progress report, so the read stops early and
                // the output stays shorter than the 2048-byte memory.
                programmer.ProgressChanged += (s, e) => programmer.CancelAsync();
                int progress;
                var cancelled = TestFiles.Run(programmer, () => programmer.ReadMemoryAsync(output, memory), out progress);
                Assert.True(cancelled.Cancelled);
                Assert.True(output.Length < memory.MemorySize);

                // Erase fails through the completion event's Error rather than by throwing from
                // EraseMemoryAsync, since Program Memory has CanErase false.
                var erased = TestFiles.Run(programmer, () => programmer.EraseMemoryAsync(memory), out progress);
                Assert.IsType<NotSupportedException>(erased.Error);
            }
        }

        [Fact]
        public void SerialInterfaceDrivesRtsAndDtrAndKeepsItsSettings()
        {
            var spi = (AlgorithmBuilderSpiInterface) new AlgorithmBuilderSpiInterfaceInfo().CreateInterface();
            // Reflection reads the private field "port" so the test can watch the RTS and DTR
            // lines; renaming that field breaks this test.
            var port = (SerialPort) typeof(AlgorithmBuilderSpiInterface)
                .GetField("port", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(spi);

            spi.Sck = true;
            spi.Reset = true;
            // With the default mapping RTS follows Sck and DTR carries the opposite of Reset, so
            // Sck=true and Reset=true give RTS true and DTR false.
            Assert.Equal(new[] { true, false }, new[] { port.RtsEnable, port.DtrEnable });
            spi.InvertSck = true;
            spi.InvertReset = true;
            spi.Sck = true;
            spi.Reset = true;
            // Each invert flag flips its own line, so the same values now give RTS false and DTR
            // true.
            Assert.Equal(new[] { false, true }, new[] { port.RtsEnable, port.DtrEnable });
            spi.OutputPins = AlgorithmBuilderSpiInterface.OutputPinMapping.RtsReset_DtrSck;
            spi.Sck = false;
            spi.Reset = false;
            // RtsReset_DtrSck swaps the lines. Reset=false inverted puts false on RTS, and
            // Sck=false inverted puts true on DTR.
            Assert.Equal(new[] { false, true }, new[] { port.RtsEnable, port.DtrEnable });

            spi.Port = "/dev/ttyS7";
            spi.BaudRate = 9600;
            spi.InvertMiso = true;
            // GetObjectData fills the SerializationInfo, and the non-public constructor taking
            // (SerializationInfo, StreamingContext) rebuilds a copy from it.
            var info = new SerializationInfo(typeof(AlgorithmBuilderSpiInterface), new FormatterConverter());
            spi.GetObjectData(info, new StreamingContext());
            var copy = (AlgorithmBuilderSpiInterface) Activator.CreateInstance(typeof(AlgorithmBuilderSpiInterface),
                BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { info, new StreamingContext() }, null);

            // InvertMosi is expected false because it was never set. Info must survive the round
            // trip as an equal value.
            Assert.Equal(new object[] { "/dev/ttyS7", 9600, true, false, true, true, spi.OutputPins, spi.Info },
                new object[] { copy.Port, copy.BaudRate, copy.InvertMiso, copy.InvertMosi, copy.InvertSck, copy.InvertReset, copy.OutputPins, copy.Info });
        }

        /// <summary>
        /// A chip that never answers: MISO stays low.
        /// </summary>
        private class SilentChip : ISpiInterface
        {
            public HardwareInterfaceInfo Info { get { return null; } }
            public bool Sck { get; set; }
            /// <summary>
            /// Always low, whatever is written to Mosi, Sck or Reset.
            /// </summary>
            public bool Miso { get { return false; } }
            public bool Mosi { get; set; }
            public bool Reset { get; set; }
            public bool InvertSck { get; set; }
            public bool InvertMiso { get; set; }
            public bool InvertMosi { get; set; }
            public bool InvertReset { get; set; }
            public void Open() { }
            public void Close() { }
            public void Dispose() { }
        }
    }
}
