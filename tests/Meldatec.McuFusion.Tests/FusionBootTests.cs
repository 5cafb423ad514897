/*
 * Tests the FusionBoot programmer. The static constructor loads the plug-ins from the output
 * folder and then from a generated broken plug-in, before any test of the class runs. One test
 * runs a full write, read and erase against a simulated device served on a pseudo terminal. Other
 * tests feed scripted answer bytes that make Open or a read fail, and one round-trips the serial
 * interface's settings. Ok, Packet and Bad build those scripts: OK status bytes, packets framed by
 * a length byte and an XOR checksum, and a corrupted checksum.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.Serialization;
using System.Threading;
using Meldatec.McuFusion.Common;
using Meldatec.McuFusion.Common.Utils;
using Meldatec.McuFusion.FusionBoot;
using Meldatec.McuFusion.Stubs;
using Xunit;
using Assert = Xunit.Assert;

namespace Meldatec.McuFusion.Tests
{
    public class FusionBootTests
    {
        private static readonly FusionBootProgrammerInfo info = new FusionBootProgrammerInfo();

        static FusionBootTests()
        {
            AssemblyLoader.LoadAll(AppContext.BaseDirectory);
            // The broken folder is loaded after the good one.
            // DeviceListAndPlugInsAreFoundBesideABrokenPlugIn then expects the programmer infos to
            // be found all the same.
            AssemblyLoader.LoadAll(BrokenPlugInFolder());
        }

        /// <summary>
        /// A folder with a plug-in whose class derives from one in an assembly that is not there.
        /// </summary>
        private static string BrokenPlugInFolder()
        {
            // "Missing" is built in memory and never saved, so when Broken.dll is loaded its
            // PlugIn class cannot resolve its base type.
            var missing = new PersistedAssemblyBuilder(new AssemblyName("Missing"), typeof(object).Assembly);
            var baseType = missing.DefineDynamicModule("Missing").DefineType("Base", TypeAttributes.Public);
            baseType.CreateType();
            var broken = new PersistedAssemblyBuilder(new AssemblyName("Broken"), typeof(object).Assembly);
            broken.DefineDynamicModule("Broken").DefineType("PlugIn", TypeAttributes.Public, baseType).CreateType();
            string path = TestFiles.Path("Broken.dll");
            broken.Save(path);
            // TestFiles.Path makes a new folder on each call, so this folder holds only
            // Broken.dll.
            return Path.GetDirectoryName(path);
        }

        private static FusionBootMcuInfo Mcu(string model)
        {
            return (FusionBootMcuInfo) info.SupportedMicrocontrollers.First(d => d.Model == model);
        }

        /// <summary>
        /// Joins the programmer to an interface as the program does.
        /// </summary>
        private static IProgrammer Programmer(string model, IHardwareInterface hardwareInterface)
        {
            var adapter = new FusionBootAdapterInfo().CreateAdapter(hardwareInterface);
            return info.CreateProgrammer(Mcu(model), adapter);
        }

        [Fact]
        public void DeviceListAndPlugInsAreFoundBesideABrokenPlugIn()
        {
            // Exactly two ProgrammerInfo objects are expected; nothing comes from Broken.dll.
            Assert.Equal(2, AssemblyLoader.GetObjects<ProgrammerInfo>().Count);
            var devices = info.SupportedMicrocontrollers.Cast<FusionBootMcuInfo>().ToList();

            Assert.Equal(new[] { "ATmega328P", "ATmega8" }, devices.Select(d => d.Model));
            Assert.Equal(new byte[] { 0x1E, 0x93, 0x07 }, devices[1].ModelCode);
            // The ATmega8 is index 1 after sorting. Its 8192-byte flash in 64-byte pages makes 128
            // pages, and its EEPROM is 512 bytes in 4-byte pages.
            Assert.Equal(new[] { "Flash 8192 64", "EEPROM 512 4" }, devices[1].Memory.Select(m => m.Name + " " + m.MemorySize + " " + m.PageSize));
            Assert.All(devices.SelectMany(d => d.Memory), m => Assert.True(m.EmptyValue == 0xFF && m.CanRead && m.CanWrite && m.CanErase));
        }

        [Fact]
        public void FlashIsWrittenReadBackAndErasedOnThePseudoTerminal()
        {
            string port;
            // The master end is served by the simulated device; the returned port name is what the
            // programmer opens.
            var master = FusionBootDevice.OpenPseudoTerminal(out port);
            var device = new FusionBootDevice(Mcu("ATmega8"));
            // A background thread does not keep the test process alive when the test ends.
            new Thread(() => device.Serve(master)) { IsBackground = true }.Start();

            var serial = new FusionBootSerialInterfaceInfo().CreateInterface();
            // CreateInterface returns the interface type, so Port is set through TypeDescriptor.
            TypeDescriptor.GetProperties(serial)["Port"].SetValue(serial, port);
            using (var programmer = Programmer("ATmega8", serial))
            {
                programmer.Open();
                var flash = Mcu("ATmega8").GetMemory("Flash");
                var image = TestFiles.Random(1000, 9);
                int progress;
                var written = TestFiles.Run(programmer, () => programmer.WriteMemoryAsync(new TrickleStream(image), flash), out progress);
                Assert.Null(written.Error);
                Assert.True(progress > 0);
                // 8192 - 1000 = 7192 bytes past the image must read as 0xFF.
                Assert.Equal(image.Concat(Enumerable.Repeat((byte) 0xFF, 7192)), TestFiles.Read(programmer, flash));

                var erased = TestFiles.Run(programmer, () => programmer.EraseMemoryAsync(flash), out progress);
                Assert.Null(erased.Error);
                Assert.Equal(Enumerable.Repeat((byte) 0xFF, 8192), TestFiles.Read(programmer, flash));
            }
        }

        public static IEnumerable<object[]> OpenFailures()
        {
            // Packet(0, 1, 0, 1) is 04 00 01 00 01 00; the checksum is 0 because 0^1^0^1 = 0.
            var version1 = Packet(0, 1, 0, 1);
            // A signature other than the ATmega8's 1E 93 07 gives "Invalid device."
            yield return new object[] { Ok(version1, Packet(0x1E, 0x95, 0x0F)), typeof(InvalidOperationException), "Invalid device." };
            // A version other than 0, 1, 0, 1 ends Open with NotSupportedException.
            yield return new object[] { Ok(Packet(0, 2, 0, 1)), typeof(NotSupportedException), null };
            // The next two cases corrupt the checksum of the version packet and then of the
            // signature packet.
            yield return new object[] { Ok(Bad(version1)), typeof(InvalidOperationException), "Control sum error." };
            yield return new object[] { Ok(version1, Bad(Packet(0x1E, 0x93, 0x07))), typeof(InvalidOperationException), "Control sum error." };
            // Two NotEnabled answers fail Open: the first is retried, as
            // FirstEnableIsRetriedAndABadPageChecksumEndsTheRead shows, and the second is not.
            yield return new object[] { new byte[] { (byte) Result.NotEnabled, (byte) Result.NotEnabled }, typeof(Exception), "Cannot open FusionBoot device." };
        }

        [Theory]
        [MemberData(nameof(OpenFailures))]
        public void OpenChecksTheAnswers(byte[] answers, Type exceptionType, string message)
        {
            using (var programmer = Programmer("ATmega8", new ScriptedDevice(answers)))
            {
                // Assert.Throws with a Type matches that exact type, so the last case must throw
                // System.Exception itself, not a subclass.
                var exception = Assert.Throws(exceptionType, () => programmer.Open());
                // A null message means only the exception type is checked.
                if (message != null)
                    Assert.Equal(message, exception.Message);
            }
        }

        [Fact]
        public void FirstEnableIsRetriedAndABadPageChecksumEndsTheRead()
        {
            var page = new byte[4];
            // The script is NotEnabled, then OK for the retried Enable, then OK with the version,
            // then OK with the signature. Two OK bytes answer the read, and the page follows.
            var answers = new[] { (byte) Result.NotEnabled }
                .Concat(Ok(Packet(0, 1, 0, 1), Packet(0x1E, 0x93, 0x07)))
                .Concat(new[] { (byte) Result.OK, (byte) Result.OK }).Concat(Bad(page.Concat(new byte[] { 0 }).ToArray()));
            using (var programmer = Programmer("ATmega8", new ScriptedDevice(answers.ToArray())))
            {
                programmer.Open();
                int progress;
                var read = TestFiles.Run(programmer, () => programmer.ReadMemoryAsync(new MemoryStream(), Mcu("ATmega8").GetMemory("EEPROM")), out progress);
                Assert.IsType<InvalidOperationException>(read.Error);
                Assert.Equal("Control sum error.", read.Error.Message);
            }
        }

        [Fact]
        public void SerialInterfaceKeepsItsSettings()
        {
            var serial = new FusionBootSerialInterfaceInfo().CreateInterface();
            var properties = TypeDescriptor.GetProperties(serial);
            properties["Port"].SetValue(serial, "/dev/ttyUSB3");
            properties["ReadTimeout"].SetValue(serial, 1234);
            properties["WriteTimeout"].SetValue(serial, 4321);

            var data = new SerializationInfo(serial.GetType(), new FormatterConverter());
            ((ISerializable) serial).GetObjectData(data, new StreamingContext());
            var copy = Activator.CreateInstance(serial.GetType(), BindingFlags.NonPublic | BindingFlags.Instance, null,
                new object[] { data, new StreamingContext() }, null);

            Assert.Equal(new object[] { "/dev/ttyUSB3", 1234, 4321 },
                new[] { "Port", "ReadTimeout", "WriteTimeout" }.Select(p => properties[p].GetValue(copy)));
            // Info must be the very same object after the round trip, not an equal copy.
            Assert.Same(serial.Info, ((IHardwareInterface) copy).Info);
        }

        /// <summary>
        /// OK to Enable, then OK before each given packet.
        /// </summary>
        private static byte[] Ok(params byte[][] packets)
        {
            // The leading OK answers Enable; each packet then gets its own OK before it.
            var answers = new List<byte> { (byte) Result.OK };
            foreach (var packet in packets)
            {
                answers.Add((byte) Result.OK);
                answers.AddRange(packet);
            }
            return answers.ToArray();
        }

        /// <summary>
        /// A length byte, the data and their XOR checksum.
        /// </summary>
        private static byte[] Packet(params byte[] data)
        {
            return new[] { (byte) data.Length }.Concat(data).Concat(new[] { data.Aggregate((byte) 0, (s, b) => (byte) (s ^ b)) }).ToArray();
        }

        private static byte[] Bad(byte[] packet)
        {
            // The array is changed in place and returned. XOR with a nonzero value always changes
            // the byte, so the checksum no longer matches.
            packet[packet.Length - 1] ^= 0x5A;
            return packet;
        }

        /// <summary>
        /// Plays a device that gives the scripted bytes, one a read, whatever is written.
        /// </summary>
        private class ScriptedDevice : IFusionBootInterface
        {
            private readonly Queue<byte> answers;

            public ScriptedDevice(byte[] answers)
            {
                this.answers = new Queue<byte>(answers);
            }

            public HardwareInterfaceInfo Info { get { return null; } }
            public void Open() { }
            public void Close() { }
            public void Dispose() { }
            public void Write(IList<byte> data) { }
            public void WriteByte(byte data) { }
            /// <summary>
            /// Queue.Dequeue throws InvalidOperationException once the script runs out. Everything
            /// written is ignored.
            /// </summary>
            public byte ReadByte() { return answers.Dequeue(); }
            public void DiscardInputBuffer() { }
            public void DiscardOutputBuffer() { }
        }
    }
}
