using System;
using System.IO;
using System.Linq;
using Meldatec.McuFusion.Cli;
using Xunit;

namespace Meldatec.McuFusion.Tests
{
    public class CliTests
    {
        private const string Avr = "AVR Bitbang SPI Programmer";

        [Fact]
        public void HexWrittenToTheSimulatedAvrReadsBackToAnEqualBin()
        {
            string hex = TestFiles.Path("image.hex"), bin = TestFiles.Path("image.bin");
            var image = TestFiles.Random(48, 10);
            File.WriteAllLines(hex, new[]
            {
                TestFiles.Record(0, 0, image.Take(16).ToArray()),
                TestFiles.Record(0, 16, image.Skip(16).ToArray()),
                TestFiles.Record(1, 0)
            });

            int code = Program.Main(new[] { Avr, "Simulated AVR", "ATtiny2313", "Model=ATtiny2313", "Delay=0", "ReliableReading=5 attempts",
                "write", "Program Memory", hex, "read", "Program Memory", bin });

            Assert.Equal(0, code);
            Assert.Equal(image.Concat(Enumerable.Repeat((byte) 0xFF, 2000)), File.ReadAllBytes(bin));
        }

        [Theory]
        [InlineData(new[] { "Nothing", "Simulated AVR", "ATmega8" }, "\"FusionBoot Programmer\"")]
        [InlineData(new[] { Avr, "Simulated AVR", "ATmega9" }, "ATtiny2313: Program Memory (2048 bytes), EEPROM (128 bytes)")]
        [InlineData(new[] { Avr, "Simulated AVR", "ATmega8", "read", "Flash", "x.bin" }, "ATmega8 has: Program Memory (8192 bytes)")]
        [InlineData(new[] { Avr, "Simulated AVR", "ATmega8", "Speed=1" }, "Settings: Model, InvertSck, InvertMiso, InvertMosi, InvertReset, Delay, ReliableReading, PagedEepromProgramming")]
        [InlineData(new[] { Avr, "Simulated AVR", "ATmega8", "read", "EEPROM", "x.hex" }, "Writable types: .bin (Flat Binary File)")]
        [InlineData(new[] { Avr, "Simulated AVR", "ATmega8", "write", "EEPROM", "x.srec" }, ".eep (EEPROM Hex Files)")]
        public void HarmlessMistakesGiveAMessageAndExitCodeOne(string[] args, string message)
        {
            var error = new StringWriter();
            var standardError = Console.Error;
            Console.SetError(error);
            try
            {
                Assert.Equal(1, Program.Main(args));
            }
            finally
            {
                Console.SetError(standardError);
            }
            Assert.Contains(message, error.ToString());
        }
    }
}
