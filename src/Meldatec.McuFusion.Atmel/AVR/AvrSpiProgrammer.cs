/*
 * Drives an AVR device over an SPI adapter by sending fixed-form instruction frames through
 * PerformIO and taking result bytes from the response. DoOpen must run first: it sends the enable
 * instruction, checks the echoed byte and verifies the device signature. Reads pick an instruction
 * builder by memory name and fetch one byte per address, repeated as ReliableReading requires.
 * Writes go page by page or byte by byte, depending on the memory's serial page size and the paged
 * EEPROM setting. Every transfer loop runs inside a realtime priority scope and stops early on
 * cancellation.
 */
namespace Meldatec.McuFusion.Atmel.AVR {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Meldatec.McuFusion.Common;
    using Meldatec.McuFusion.Common.Utils;
    using Meldatec.McuFusion.Spi;
    using System.ComponentModel;
    using Meldatec.McuFusion.Common.ComponentModel;

    [Serializable]
    public class AvrSpiProgrammer : ProgrammerBase<AvrMcuInfo, AvrSpiProgrammerInfo, ISpiAdapter> {
        /// <summary>
        /// Starts equal to the DefaultValue attribute on ReliableReading.
        /// </summary>
        private ReliableReadingMode reliableReading = ReliableReadingMode.ThreeSame;
        private bool pagedEepromProgramming;
        /// <summary>
        /// Fixed at construction; the user choice in pagedEepromProgramming is kept false whenever
        /// this is false.
        /// </summary>
        private readonly bool supportsPagedEepromProgramming;

        public AvrSpiProgrammer(AvrMcuInfo device, AvrSpiProgrammerInfo info, ISpiAdapter adapter)
            : base(device, info, adapter) {
            // If no memory named "EEPROM" is found, the lookup gives null and both flags start
            // false; otherwise paged mode starts on exactly when the EEPROM serial page size is
            // above 1.
            var eeprom = (AvrMemoryClassInfo)device.GetMemory("EEPROM");
            this.pagedEepromProgramming = this.supportsPagedEepromProgramming = 
                eeprom != null && eeprom.SerialOptions.PageSize > 1;
        }

        [DefaultValue(ReliableReadingMode.ThreeSame)]
        [DisplayName("Reliable Reading")]
        [Description("If enabled, the application will read each byte several times, to ensure the result.")]
        public ReliableReadingMode ReliableReading {
            get { return this.reliableReading; }
            set { this.reliableReading = value; }
        }

        [DisplayName("Use Paged EEPROM Programming")]
        [Description("Use paged EEPROM programming if supported by the MCU.")]
        [DefaultValue(true)]
        public bool PagedEepromProgramming {
            // Both accessors AND with the support flag, so setting true on a device without paged
            // EEPROM leaves the value false.
            get { return this.pagedEepromProgramming && this.supportsPagedEepromProgramming; }
            set { this.pagedEepromProgramming = value && this.supportsPagedEepromProgramming; }
        }

        [TypeConverter(typeof(EnumTypeConverter))]
        public enum ReliableReadingMode {
            [Description("Disabled")]
            Disabled,

            [Description("Read until 3 same values")]
            ThreeSame,

            [Description("5 attempts")]
            FiveAttempts
        }

        protected override void DoOpen() {
            var instruction = this.GetProgrammingEnableInstruction();
            var response = this.Adapter.PerformIO(instruction);
            // Reply byte 2 must equal the second enable byte. On a mismatch the instruction is
            // sent once more after a wait, and a second mismatch aborts the open.
            if (response[2] != instruction[1]) {
                WaitHelper.Wait(1000000);
                response = this.Adapter.PerformIO(instruction);
                if (response[2] != instruction[1]) {
                    throw new InvalidOperationException("Communication is out of synchronization.");
                }
            }

            // Reads the three signature bytes and compares them with the device's model code.
            this.VerifySignature();
        }

        protected override void DoReadMemory(MemoryArgument arg, AsyncContext context) {
            Func<uint, IList<byte>> getReadInstruction;
            // Only "Program Memory" and "EEPROM" are readable; any other name throws before any
            // I/O.
            switch (arg.Memory.Name) {
                case "Program Memory":
                    getReadInstruction = this.GetReadProgramMemoryInstruction;
                    break;
                case "EEPROM":
                    getReadInstruction = this.GetReadEepromInstruction;
                    break;
                default:
                    throw new InvalidOperationException();
            }

            // Realtime priority lasts for the whole loop, and the using block releases it even
            // when cancellation breaks out or a read throws.
            using (var scope = PriorityScope.Realtime) {
                for (uint i = 0; i < arg.Memory.MemorySize; ++i) {
                    // On cancellation the stream keeps the bytes read so far.
                    if (context.CancellationPending) {
                        context.Cancel = true;
                        break;
                    }

                    var value = this.ReadMemoryByte(i, getReadInstruction);
                    arg.Stream.WriteByte(value);
                    // Integer division: with 1024 bytes, address 512 reports 50 and the last
                    // address reports 99.
                    context.ReportProgress((int)((i * 100) / arg.Memory.MemorySize));
                }
            }
        }

        protected override void DoWriteMemory(MemoryArgument arg, AsyncContext context) {
            var memory = (AvrMemoryClassInfo)arg.Memory;
            // Paged writing needs a page size above 1; EEPROM also needs the paged option, so with
            // that option off EEPROM falls back to byte writes.
            if (memory.SerialOptions.PageSize > 1 && (memory.Name != "EEPROM" || this.pagedEepromProgramming)) {
                this.WritePagedMemory(arg, context);
            }
            else {
                this.WriteNonPagedMemory(arg, context);
            }
        }

        /// <summary>
        /// Erasing is not available here; every erase request throws.
        /// </summary>
        protected override void DoEraseMemory(MemoryArgument arg, AsyncContext context) {
            throw new NotSupportedException();
        }

        private void VerifySignature() {
            var readSignatureInstruction = this.GetReadSignatureInstruction();
            // The signature instruction holds three 4-byte frames, and each answer sits in the
            // last byte of its frame, hence indexes 3, 7 and 11, compared in order with ModelCode.
            var response = this.Adapter.PerformIO(readSignatureInstruction);
            var s0 = response[3];
            var s1 = response[7];
            var s2 = response[11];
            if (!new[] { s0, s1, s2 }.SequenceEqual(this.Device.ModelCode)) {
                throw new InvalidOperationException("Invalid device.");
            }
        }

        private byte ReadMemoryByte(uint address, Func<uint, IList<byte>> getReadInstruction) {
            switch (this.ReliableReading) {
                case ReliableReadingMode.Disabled:
                    // One frame, one reading, taken from byte 3.
                    return this.Adapter.PerformIO(getReadInstruction(address))[3];

                // Counts how often each value appears and returns the first one seen a third time,
                // not necessarily in a row: readings 5, 7, 5, 5 return 5 on the fourth read. Reads
                // repeat until some value reaches three.
                case ReliableReadingMode.ThreeSame: {
                        var cache = new Dictionary<byte, byte>();
                        while (true) {
                            var value = this.Adapter.PerformIO(getReadInstruction(address))[3];
                            if (cache.ContainsKey(value)) {
                                if (cache[value] == 2) {
                                    return value;
                                }
                                ++cache[value];
                            }
                            else {
                                cache.Add(value, 1);
                            }
                        }
                    }

                case ReliableReadingMode.FiveAttempts: {
                        // In this mode the builders return five copies of the frame, so one
                        // PerformIO gives five readings, one in byte 3 of each 4-byte frame.
                        var response = this.Adapter.PerformIO(getReadInstruction(address));
                        var responseValues = new[] { response[3], response[7], response[11], response[15], response[19] };
                        // A value present in at least three of five readings wins; two values
                        // cannot both reach three, so First has one candidate. Readings 9, 9, 4,
                        // 9, 4 give 9; readings 1, 2, 3, 1, 2 throw.
                        var correctValues = responseValues.GroupBy(b => b).Where(g => g.Count() >= 3).Select(g => g.Key);
                        if (correctValues.Any()) {
                            return correctValues.First();
                        }
                        else {
                            throw new Exception("An error occured while reading at address: " + address.ToString("X8"));
                        }
                    }

                default:
                    throw new Exception("Invalid mode.");
            }
        }

        private void WritePagedMemory(MemoryArgument arg, AsyncContext context) {
            Func<uint, byte, IList<byte>> getLoadInstruction;
            Func<uint, IList<byte>> getWriteInstruction;
            AvrMemoryClassInfo memory = (AvrMemoryClassInfo)arg.Memory;
            uint pageSize = (uint)memory.SerialOptions.PageSize;
            switch (memory.Name) {
                case "Program Memory":
                    getLoadInstruction = this.GetLoadProgramMemoryInstruction;
                    getWriteInstruction = this.GetWriteProgramMemoryInstruction;
                    break;
                case "EEPROM":
                    getLoadInstruction = this.GetLoadEepromInstruction;
                    getWriteInstruction = this.GetWriteEepromInstruction;
                    break;
                default:
                    throw new InvalidOperationException();
            }

            // The buffer covers the whole memory, and a shorter stream is padded with the memory's
            // EmptyValue, so every page load has a byte for each address.
            var bytes = new byte[memory.MemorySize];
            int bytesRead = arg.Stream.ReadAtLeast(bytes, bytes.Length, false);
            if (bytesRead < bytes.Length) {
                for (int i = bytesRead; i < bytes.Length; i++) {
                    bytes[i] = arg.Memory.EmptyValue;
                }
            }

            using (var scope = PriorityScope.Realtime) {
                // Steps by page start address. The inner loop reads bytes[i + j], so MemorySize
                // must be a whole number of pages. With page size 64, the page at 128 loads
                // addresses 128 to 191 and is then written with address 128.
                for (uint i = 0; i < bytes.Length; i += pageSize) {
                    if (context.CancellationPending) {
                        context.Cancel = true;
                        break;
                    }

                    for (uint j = 0; j < pageSize; j++) {
                        uint address = i + j;
                        this.Adapter.PerformIO(getLoadInstruction(address, bytes[address]));
                    }

                    // The page is written only after all its bytes are loaded, and the loop waits
                    // WriteDelay before loading the next page.
                    this.Adapter.PerformIO(getWriteInstruction(i));
                    context.ReportProgress((int)((i * 100) / memory.MemorySize));
                    WaitHelper.Wait(memory.SerialOptions.WriteDelay);
                }
            }
        }

        private void WriteNonPagedMemory(MemoryArgument arg, AsyncContext context) {
            Func<uint, byte, IList<byte>> getWriteInstruction;
            var memory = (AvrMemoryClassInfo)arg.Memory;
            // Only EEPROM is written byte by byte; any other memory reaching this path throws.
            switch (memory.Name) {
                case "EEPROM":
                    getWriteInstruction = this.GetWriteEepromByteInstruction;
                    break;
                default:
                    throw new InvalidOperationException();
            }

            // Unlike the paged path, the buffer matches the stream length, not the memory size, so
            // only the supplied bytes are written, each followed by the WriteDelay wait.
            var bytes = new byte[arg.Stream.Length];
            arg.Stream.ReadAtLeast(bytes, bytes.Length, false);
            using (var scope = PriorityScope.Realtime) {
                for (uint i = 0; i < bytes.Length; ++i) {
                    if (context.CancellationPending) {
                        context.Cancel = true;
                        break;
                    }

                    this.Adapter.PerformIO(getWriteInstruction(i, bytes[i]));
                    // Progress is measured against MemorySize, so a stream shorter than the memory
                    // ends well below 100.
                    context.ReportProgress((int)((i * 100) / memory.MemorySize));
                    WaitHelper.Wait(memory.SerialOptions.WriteDelay);
                }
            }
        }

        private IList<byte> GetProgrammingEnableInstruction() {
            return new byte[] { 0xAC, 0x53, 0x00, 0x00 };
        }

        private IList<byte> GetReadSignatureInstruction() {
            return new byte[] { 0x30, 0x00, 0x00, 0x00, 0x30, 0x00, 0x01, 0x00, 0x30, 0x00, 0x02, 0x00 };
        }

        private IList<byte> GetReadProgramMemoryInstruction(uint address) {
            // Odd byte addresses set bit 3 of the first byte, and the halved address fills the
            // next two bytes. For 0x0203 the bytes are 0x28, 0x01, 0x01.
            var instr0 = (byte)(0x20 | ((address & 0x1) << 3));
            var instr1 = (byte)(address >> 9);
            var instr2 = (byte)(address >> 1);
            // Five copies of the frame let ReadMemoryByte get five readings from one transfer.
            if (ReliableReading == ReliableReadingMode.FiveAttempts) {
                return new byte[] { 
                        instr0, instr1, instr2, 0x00,
                        instr0, instr1, instr2, 0x00,
                        instr0, instr1, instr2, 0x00,
                        instr0, instr1, instr2, 0x00,
                        instr0, instr1, instr2, 0x00,
                    };
            }
            else {
                return new byte[] { instr0, instr1, instr2, 0x00 };
            }
        }

        private IList<byte> GetLoadProgramMemoryInstruction(uint address, byte value) {
            // Same address layout as the read instruction, with the data byte last.
            var instr0 = (byte)(0x40 | ((address & 0x1) << 3));
            var instr1 = (byte)(address >> 9);
            var instr2 = (byte)(address >> 1);
            var instr3 = value;
            return new byte[] { instr0, instr1, instr2, instr3 };
        }

        private IList<byte> GetWriteProgramMemoryInstruction(uint address) {
            // Takes a byte address and halves it like the load instruction; callers pass the page
            // start.
            var instr1 = (byte)(address >> 9);
            var instr2 = (byte)(address >> 1);
            return new byte[] { 0x4C, instr1, instr2, 0x00 };
        }

        private IList<byte> GetReadEepromInstruction(uint address) {
            // EEPROM addresses are not halved: 0x1A3 splits into 0x01 and 0xA3.
            var instr1 = (byte)(address >> 8);
            var instr2 = (byte)(address & 0xFF);
            if (ReliableReading == ReliableReadingMode.FiveAttempts) {
                return new byte[] {
                    0xa0, instr1, instr2, 0x00,
                    0xa0, instr1, instr2, 0x00,
                    0xa0, instr1, instr2, 0x00,
                    0xa0, instr1, instr2, 0x00,
                    0xa0, instr1, instr2, 0x00
                };
            }
            else {
                return new byte[] { 0xa0, instr1, instr2, 0x00 };
            }
        }

        private IList<byte> GetLoadEepromInstruction(uint address, byte value) {
            byte instr1 = 0x00;
            // Page loads send only the low address byte.
            var instr2 = (byte)(address & 0xFF);
            var instr3 = value;
            return new byte[] { 0xc1, instr1, instr2, instr3 };
        }

        private IList<byte> GetWriteEepromInstruction(uint address) {
            // Callers pass the page start address; both address bytes are sent.
            var instr1 = (byte)(address >> 8);
            var instr2 = (byte)(address & 0xFF);
            return new byte[] { 0xc2, instr1, instr2, 0x00 };
        }

        private IList<byte> GetWriteEepromByteInstruction(uint address, byte value) {
            var instr1 = (byte)(address >> 8);
            var instr2 = (byte)(address & 0xFF);
            var instr3 = value;
            return new byte[] { 0xC0, instr1, instr2, instr3 };
        }
    }
}
