// Stand-in for a COM-port bit-bang cable with an AVR on it: this machine has neither, and a
// pseudo-terminal has no RTS, DTR or CTS lines. It simulates an AVR in serial programming mode on
// the SPI pins, with the signature and memory sizes of the project's own device list.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Meldatec.McuFusion.Atmel.AVR;
using Meldatec.McuFusion.Common;
using Meldatec.McuFusion.Spi;

namespace Meldatec.McuFusion.Stubs
{
    [Serializable]
    public class SimulatedAvrInterfaceInfo : HardwareInterfaceInfo
    {
        public override string Name
        {
            get { return "Simulated AVR"; }
        }

        public override string Description
        {
            get { return "Stand-in: an AVR in serial programming mode simulated on the SPI pins."; }
        }

        public override IHardwareInterface CreateInterface()
        {
            return new SimulatedAvr(this);
        }

        protected override IList<Type> ImplementedInterfaces
        {
            get { return new Type[] { typeof(ISpiInterface) }; }
        }
    }

    public class SimulatedAvr : ISpiInterface
    {
        private AvrMcuInfo device;
        private string model;
        private byte[] flash, eeprom, flashPage, eepromPage;
        private readonly byte[] instruction = new byte[4];
        private int byteIndex, bitCount;
        private byte input, output;
        private bool sck, reset;

        public SimulatedAvr(HardwareInterfaceInfo info)
        {
            Info = info;
            Model = "ATmega8";
        }

        /// <summary>
        /// The simulated chip, by model name in the device list; setting it gives a blank chip.
        /// </summary>
        public string Model
        {
            get { return model; }
            set
            {
                device = (AvrMcuInfo) new AvrSpiProgrammerInfo().SupportedMicrocontrollers.First(d => d.Model == value);
                model = value;
                flash = Blank("Program Memory", out flashPage);
                eeprom = Blank("EEPROM", out eepromPage);
            }
        }

        public HardwareInterfaceInfo Info { get; private set; }

        public bool IsOpen { get; private set; }

        public void Open()
        {
            IsOpen = true;
        }

        public void Close()
        {
            IsOpen = false;
        }

        public void Dispose()
        {
            Close();
        }

        [Browsable(false)]
        public bool Mosi { get; set; }

        public bool Miso
        {
            get { return (output & (0x80 >> bitCount)) != 0; }
        }

        [Browsable(false)]
        public bool Sck
        {
            get { return sck; }
            set
            {
                if (value && !sck && reset)
                    ShiftIn();
                sck = value;
            }
        }

        /// <summary>
        /// Setting it to true starts programming mode with an empty frame.
        /// </summary>
        [Browsable(false)]
        public bool Reset
        {
            get { return reset; }
            set
            {
                if (value && !reset)
                {
                    byteIndex = bitCount = 0;
                    input = output = 0;
                }
                reset = value;
            }
        }

        public bool InvertSck { get; set; }

        public bool InvertMiso { get; set; }

        public bool InvertMosi { get; set; }

        public bool InvertReset { get; set; }

        private byte[] Blank(string name, out byte[] page)
        {
            var memory = (AvrMemoryClassInfo) device.GetMemory(name);
            page = Enumerable.Repeat(memory.EmptyValue, memory.SerialOptions.PageSize).ToArray();
            return Enumerable.Repeat(memory.EmptyValue, memory.MemorySize).ToArray();
        }

        private void ShiftIn()
        {
            input = (byte) ((input << 1) | (Mosi ? 1 : 0));
            if (++bitCount < 8)
                return;

            bitCount = 0;
            instruction[byteIndex] = input;
            // The next byte out echoes this one, but for the data byte of a read.
            output = byteIndex == 2 ? Read() ?? input : input;
            if (++byteIndex == 4)
            {
                byteIndex = 0;
                Execute();
            }
        }

        /// <summary>
        /// Only signature, flash and EEPROM reads give data here. A real AVR also answers reads of
        /// its fuse and lock bytes; this stub just echoes the input byte for those.
        /// </summary>
        private byte? Read()
        {
            int address = (instruction[1] << 8) | instruction[2];
            switch (instruction[0])
            {
                case 0x30:
                    return device.ModelCode[instruction[2] % 3];
                case 0x20:
                case 0x28:
                    return flash[(address * 2 + (instruction[0] >> 3 & 1)) % flash.Length];
                case 0xA0:
                    return eeprom[address % eeprom.Length];
                default:
                    return null;
            }
        }

        /// <summary>
        /// Unlike a real AVR, no Programming Enable instruction is needed before other instructions
        /// are obeyed. Chip Erase and fuse or lock writes change nothing here, and every write
        /// takes effect at once, with no programming delay to wait out.
        /// </summary>
        private void Execute()
        {
            int address = (instruction[1] << 8) | instruction[2];
            byte value = instruction[3];
            switch (instruction[0])
            {
                case 0x40:
                case 0x48:
                    flashPage[(address * 2 + (instruction[0] >> 3 & 1)) % flashPage.Length] = value;
                    break;
                case 0x4C:
                    WritePage(flash, flashPage, address * 2);
                    break;
                case 0xC0:
                    eeprom[address % eeprom.Length] = value;
                    break;
                case 0xC1:
                    eepromPage[address % eepromPage.Length] = value;
                    break;
                case 0xC2:
                    WritePage(eeprom, eepromPage, address);
                    break;
            }
        }

        private static void WritePage(byte[] memory, byte[] page, int address)
        {
            Array.Copy(page, 0, memory, address % memory.Length / page.Length * page.Length, page.Length);
        }
    }
}
