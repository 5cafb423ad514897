/*
 * Runs the command-line program as a separate dotnet process and captures its standard error and
 * exit code. One test writes a generated HEX image to the simulated AVR and reads it back to a
 * binary file in a single run. A theory passes wrong names, settings, file types and failing
 * operations, and expects exit code 1 with a known text in standard error.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Meldatec.McuFusion.Tests
{
    /// <summary>
    /// Runs the start as a process in the test's output folder, where the plug-ins sit beside it.
    /// </summary>
    public class CliTests
    {
        private const string Avr = "AVR Bitbang SPI Programmer";

        private static int Start(string[] args, out string error)
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardError = true, RedirectStandardOutput = true };
            // ArgumentList passes each argument as is, so names with spaces such as the programmer
            // name need no quoting.
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Meldatec.McuFusion.Cli.dll"));
            foreach (var arg in args)
                start.ArgumentList.Add(arg);
            using (var process = Process.Start(start))
            {
                // Standard output is drained in the background while standard error is read to the
                // end, so a child that fills the output pipe cannot block and leave ReadToEnd
                // waiting forever.
                process.StandardOutput.ReadToEndAsync();
                error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        [Fact]
        public void HexWrittenToTheSimulatedAvrReadsBackToAnEqualBin()
        {
            string hex = TestFiles.Path("image.hex"), bin = TestFiles.Path("image.bin");
            var image = TestFiles.Random(48, 10);
            // The first record holds bytes 0 to 15 at address 0, the second holds the other 32
            // bytes at address 16, and type 1 ends the file.
            File.WriteAllLines(hex, new[]
            {
                TestFiles.Record(0, 0, image.Take(16).ToArray()),
                TestFiles.Record(0, 16, image.Skip(16).ToArray()),
                TestFiles.Record(1, 0)
            });

            string error;
            // The arguments run programmer, interface and device, then Name=Value settings, then
            // one or more triples of operation, memory and file.
            int code = Start(new[] { Avr, "Simulated AVR", "ATtiny2313", "Model=ATtiny2313", "Delay=0", "ReliableReading=5 attempts",
                "write", "Program Memory", hex, "read", "Program Memory", bin }, out error);

            Assert.Equal("", error);
            Assert.Equal(0, code);
            // 48 image bytes plus 2000 empty bytes fill the ATtiny2313's 2048-byte flash.
            Assert.Equal(image.Concat(Enumerable.Repeat((byte) 0xFF, 2000)), File.ReadAllBytes(bin));
        }

        [Theory]
        [InlineData(new[] { "Nothing", "Simulated AVR", "ATmega8" }, "\"FusionBoot Programmer\"")]
        [InlineData(new[] { Avr, "Simulated AVR", "ATmega9" }, "ATtiny2313: Program Memory (2048 bytes), EEPROM (128 bytes)")]
        [InlineData(new[] { Avr, "Simulated AVR", "ATmega8", "read", "Flash", "x.bin" }, "ATmega8 has: Program Memory (8192 bytes)")]
        [InlineData(new[] { Avr, "Simulated AVR", "ATmega8", "Speed=1" }, "Settings: Model, InvertSck, InvertMiso, InvertMosi, InvertReset, Delay, ReliableReading, PagedEepromProgramming")]
        [InlineData(new[] { Avr, "Simulated AVR", "ATmega8", "read", "EEPROM", "x.hex" }, "Writable types: .bin (Flat Binary File)")]
        [InlineData(new[] { Avr, "Simulated AVR", "ATmega8", "write", "EEPROM", "x.srec" }, ".eep (EEPROM Hex Files)")]
        [InlineData(new[] { Avr, "Simulated AVR", "ATmega328P", "Delay=0" }, "Invalid device.")]
        [InlineData(new[] { Avr, "Simulated AVR", "ATmega8", "Delay=0", "erase", "EEPROM" }, "Specified method is not supported.")]
        public void MistakesAndFailuresGiveAMessageAndExitCodeOne(string[] args, string message)
        {
            string error;
            // Contains is used rather than Equal, so the expected text may be any part of the
            // error output.
            Assert.Equal(1, Start(args, out error));
            Assert.Contains(message, error);
        }
    }
}
