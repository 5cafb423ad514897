// Stand-in for a chip running the FusionBoot bootloader (a device; its firmware is not here). It
// answers the FusionBoot protocol on a pseudo-terminal, with the model code and memory classes of
// the project's own FusionBoot device list; memory lives as long as the process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Meldatec.McuFusion.FusionBoot;
using Meldatec.McuFusion.FusionBoot.Atmel.AVR;
using Microsoft.Win32.SafeHandles;

namespace Meldatec.McuFusion.Stubs
{
    public class FusionBootDevice
    {
        private static readonly byte[] classBits = { 0x0, 0x3, 0xC, 0xF };
        private readonly FusionBootMcuInfo mcu;
        private readonly byte[][] memory;

        public FusionBootDevice(FusionBootMcuInfo mcu)
        {
            this.mcu = mcu;
            memory = mcu.Memory.Select(m => Enumerable.Repeat(m.EmptyValue, m.MemorySize).ToArray()).ToArray();
        }

        public static int Main(string[] args)
        {
            string model = args.Length > 0 ? args[0] : "ATmega8";
            var mcu = AvrMcuInfo.GetAllDevices().FirstOrDefault(d => d.Model == model);
            if (mcu == null)
            {
                Console.Error.WriteLine("Unknown model. Models: " + string.Join(", ", AvrMcuInfo.GetAllDevices().Select(d => d.Model)));
                return 1;
            }

            string port;
            var master = OpenPseudoTerminal(out port);
            Console.WriteLine(port);
            new FusionBootDevice(mcu).Serve(master);
            return 0;
        }

        /// <summary>
        /// Opens a pseudo-terminal pair in raw mode and keeps its slave side open, so that reads
        /// don't fail between clients. Returns the master side; port is the slave's path.
        /// </summary>
        public static Stream OpenPseudoTerminal(out string port)
        {
            const int O_RDWR = 2, O_NOCTTY = 0x100;
            int master = posix_openpt(O_RDWR | O_NOCTTY);
            if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0)
                throw new IOException("Cannot open a pseudo-terminal.");
            port = Marshal.PtrToStringAnsi(ptsname(master));
            int slave = open(port, O_RDWR | O_NOCTTY);
            var termios = new byte[256];
            tcgetattr(slave, termios);
            cfmakeraw(termios);
            tcsetattr(slave, 0, termios);
            return new FileStream(new SafeFileHandle((IntPtr) master, true), FileAccess.ReadWrite, 1);
        }

        /// <summary>
        /// Answers commands until the stream ends.
        /// </summary>
        public void Serve(Stream port)
        {
            try
            {
                while (true)
                    Answer(port, Read(port, 1)[0]);
            }
            catch (EndOfStreamException)
            {
            }
        }

        private void Answer(Stream port, byte command)
        {
            switch ((Command) command)
            {
                case Command.Enable:
                    port.WriteByte((byte) Result.OK);
                    return;
                case Command.GetFusionInfo:
                    Send(port, Result.OK, new byte[] { 4 }, new byte[] { 0, 1, 0, 1 });
                    return;
                case Command.GetDeviceInfo:
                    Send(port, Result.OK, new[] { (byte) mcu.ModelCode.Count }, mcu.ModelCode.ToArray());
                    return;
            }

            int index = Array.IndexOf(classBits, (byte) (command & 0x0F));
            var operation = (Command) (command & 0xF0);
            if (index < 0 || index >= memory.Length ||
                (operation != Command.ReadMemory && operation != Command.WriteMemory && operation != Command.EraseMemory))
            {
                port.WriteByte((byte) Result.NotSupported);
                return;
            }

            port.WriteByte((byte) Result.OK);
            int pageSize = mcu.Memory[index].PageSize;
            byte[] packet = Read(port, 2 + (operation == Command.WriteMemory ? pageSize : 0) + 1);
            if (ControlSum(packet.Take(packet.Length - 1), command) != packet[packet.Length - 1])
            {
                port.WriteByte((byte) Result.ControlSumError);
                return;
            }

            int offset = (packet[0] | packet[1] << 8) * pageSize;
            switch (operation)
            {
                case Command.EraseMemory:
                    for (int i = 0; i < pageSize; i++)
                        memory[index][offset + i] = mcu.Memory[index].EmptyValue;
                    port.WriteByte((byte) Result.OK);
                    break;
                case Command.ReadMemory:
                    Send(port, Result.OK, new byte[0], memory[index].Skip(offset).Take(pageSize).ToArray());
                    break;
                default:
                    Array.Copy(packet, 2, memory[index], offset, pageSize);
                    port.WriteByte((byte) Result.OK);
                    break;
            }
        }

        private static void Send(Stream port, Result result, byte[] head, byte[] data)
        {
            var answer = new List<byte> { (byte) result };
            answer.AddRange(head);
            answer.AddRange(data);
            answer.Add(ControlSum(data, 0));
            port.Write(answer.ToArray(), 0, answer.Count);
        }

        private static byte[] Read(Stream port, int count)
        {
            var data = new byte[count];
            for (int i = 0; i < count; i++)
            {
                int value = port.ReadByte();
                if (value < 0)
                    throw new EndOfStreamException();
                data[i] = (byte) value;
            }
            return data;
        }

        private static byte ControlSum(IEnumerable<byte> data, byte seed)
        {
            return data.Aggregate(seed, (sum, item) => (byte) (sum ^ item));
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int posix_openpt(int flags);

        [DllImport("libc", SetLastError = true)]
        private static extern int grantpt(int fd);

        [DllImport("libc", SetLastError = true)]
        private static extern int unlockpt(int fd);

        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr ptsname(int fd);

        [DllImport("libc", SetLastError = true)]
        private static extern int open(string path, int flags);

        [DllImport("libc", SetLastError = true)]
        private static extern int tcgetattr(int fd, byte[] termios);

        [DllImport("libc", SetLastError = true)]
        private static extern int tcsetattr(int fd, int action, byte[] termios);

        [DllImport("libc")]
        private static extern void cfmakeraw(byte[] termios);
    }
}
