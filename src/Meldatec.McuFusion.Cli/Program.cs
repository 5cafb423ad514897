/*
 * Runs the command line: it loads plug-ins from the program's folder, then picks a programmer and
 * an interface by name, an adapter that both accept, and a device model. Every operation is parsed
 * into a step before any hardware is created, so a bad argument fails without touching a port.
 * After that, the interface, adapter and programmer are built in that order and the settings are
 * applied. The programmer is then opened and the steps run one at a time, each blocking in Wait
 * until it completes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using Meldatec.McuFusion.Common;
using Meldatec.McuFusion.Common.Utils;
using Meldatec.McuFusion.Files;

namespace Meldatec.McuFusion.Cli
{
    /// <summary>
    /// The host's part: loads the plug-ins beside itself, joins a programmer, an adapter and an
    /// interface, applies the settings and runs the memory operations in order.
    /// </summary>
    public static class Program
    {
        private const string Usage =
            "Usage: dotnet Meldatec.McuFusion.Cli.dll <programmer> <interface> <mcu> [Name=Value ...] " +
            "[read <memory> <file> | write <memory> <file> | erase <memory>] ...";

        /// <summary>
        /// Any failure is reported as its message alone on standard error, with exit code 1,
        /// whether it is a bad argument or an operation error rethrown by Wait; success exits with
        /// 0.
        /// </summary>
        public static int Main(string[] args)
        {
            try
            {
                Run(args);
                return 0;
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine(exception.Message);
                return 1;
            }
        }

        private static void Run(string[] args)
        {
            AssemblyLoader.LoadAll(AppContext.BaseDirectory);
            var programmers = AssemblyLoader.GetObjects<ProgrammerInfo>();
            var interfaces = AssemblyLoader.GetObjects<HardwareInterfaceInfo>();
            var names = "Programmers: " + Names(programmers) + Environment.NewLine + "Interfaces: " + Names(interfaces);
            if (args.Length < 3)
                throw new Exception(Usage + Environment.NewLine + names);

            var programmerInfo = programmers.FirstOrDefault(p => p.Name == args[0]);
            var interfaceInfo = interfaces.FirstOrDefault(i => i.Name == args[1]);
            if (programmerInfo == null || interfaceInfo == null)
                throw new Exception("Unknown programmer or interface." + Environment.NewLine + names);
            // The first adapter in load order that accepts the chosen interface and is accepted by
            // the programmer wins; any other adapter that would also fit is ignored.
            var adapterInfo = AssemblyLoader.GetObjects<HardwareAdapterInfo>()
                .FirstOrDefault(a => a.Supports(interfaceInfo) && programmerInfo.Supports(a));
            if (adapterInfo == null)
                throw new Exception("No adapter joins this programmer to this interface.");
            var devices = programmerInfo.SupportedMicrocontrollers;
            var mcu = devices.FirstOrDefault(d => d.Model == args[2]);
            if (mcu == null)
                throw new Exception("Unknown MCU. Supported: " + Environment.NewLine +
                    string.Join(Environment.NewLine, devices.Select(d => d.Model + ": " + MemoryNames(d))));

            // Settings are only the Name=Value arguments right after the three names. The first
            // argument without '=' starts the operations, and any later argument with '=' is taken
            // as an operation token.
            var operations = args.Skip(3).SkipWhile(a => a.Contains('=')).ToList();
            var steps = new List<Action<IProgrammer>>();
            // erase takes two tokens, and read or write take three, so "erase M read M f.bin"
            // gives steps at indexes 0 and 2. Parse checks the token at i first, so an unknown
            // word throws before the step size is used.
            for (int i = 0; i < operations.Count; i += operations[i] == "erase" ? 2 : 3)
                steps.Add(Parse(operations, i, mcu));

            var hardwareInterface = interfaceInfo.CreateInterface();
            var adapter = adapterInfo.CreateAdapter(hardwareInterface);
            using (var programmer = programmerInfo.CreateProgrammer(mcu, adapter))
            {
                // Settings are applied after the programmer is built and before Open. Each one
                // goes to the first of interface, adapter and programmer that has a writable,
                // browsable property of that name.
                foreach (var setting in args.Skip(3).TakeWhile(a => a.Contains('=')))
                    Apply(setting, hardwareInterface, adapter, programmer);

                // Starts at -1 so the first report is printed, even 0%; repeats of the same
                // percentage are skipped. The carriage return rewrites one console line, which
                // Wait ends with a newline.
                int shown = -1;
                programmer.ProgressChanged += (s, e) =>
                {
                    if (e.ProgressPercentage != shown)
                        Console.Write("\r{0}%", shown = e.ProgressPercentage);
                };
                // Setting e.Cancel keeps the process alive on Ctrl+C and passes the request to the
                // programmer. The running step then ends as cancelled, which Wait turns into an
                // exception.
                Console.CancelKeyPress += (s, e) =>
                {
                    e.Cancel = true;
                    programmer.CancelAsync();
                };
                programmer.Open();
                foreach (var step in steps)
                    step(programmer);
            }
        }

        /// <summary>
        /// Checks one operation and its arguments now and returns the work to run later. File types
        /// are checked by extension only, so a missing or unreadable file fails only when the step
        /// runs.
        /// </summary>
        private static Action<IProgrammer> Parse(IList<string> operations, int i, DeviceInfo mcu)
        {
            string operation = operations[i];
            if (operation != "read" && operation != "write" && operation != "erase")
                throw new Exception("Unknown operation " + operation + "." + Environment.NewLine + Usage);
            var memory = i + 1 < operations.Count ? mcu.GetMemory(operations[i + 1]) : null;
            if (memory == null)
                throw new Exception("Unknown memory. " + mcu.Model + " has: " + MemoryNames(mcu));
            if (operation == "erase")
                return programmer => Wait(programmer, () => programmer.EraseMemoryAsync(memory));
            if (i + 2 >= operations.Count)
                throw new Exception(Usage);

            var file = new FileInfo(operations[i + 2]);
            if (operation == "write")
            {
                CheckFileType(file, FileFactory.GetReadableFileTypes(), "Readable");
                return programmer =>
                {
                    IList<byte> data;
                    using (var reader = FileFactory.CreateReader(file, memory.EmptyValue))
                        data = reader.ReadAll();
                    var input = new MemoryStream(data.ToArray());
                    Wait(programmer, () => programmer.WriteMemoryAsync(input, memory));
                };
            }

            CheckFileType(file, FileFactory.GetWritableFileTypes(), "Writable");
            return programmer =>
            {
                // The read data lands in memory first; the file is created only after Wait returns
                // normally, so a failed or cancelled read leaves no file.
                var output = new MemoryStream();
                Wait(programmer, () => programmer.ReadMemoryAsync(output, memory));
                using (var writer = FileFactory.CreateWriter(file, memory.EmptyValue))
                    writer.WriteAll(output.ToArray());
            };
        }

        /// <summary>
        /// Starts an operation and waits for its AsyncCompleted; an error or a cancellation throws.
        /// </summary>
        private static void Wait(IProgrammer programmer, Action start)
        {
            AsyncCompletedEventArgs completed = null;
            using (var done = new ManualResetEventSlim())
            {
                AsyncCompletedEventHandler handler = (s, e) =>
                {
                    completed = e;
                    done.Set();
                };
                // Subscribed before start so that an operation finishing at once still signals,
                // and removed afterwards so each later step sees only its own completion.
                programmer.AsyncCompleted += handler;
                start();
                done.Wait();
                programmer.AsyncCompleted -= handler;
            }
            Console.WriteLine();
            if (completed.Error != null)
                throw completed.Error;
            if (completed.Cancelled)
                throw new Exception("Cancelled.");
        }

        /// <summary>
        /// Sets a property of the first target that has it, through the property's own converter,
        /// as a property grid does.
        /// </summary>
        private static void Apply(string setting, params object[] targets)
        {
            // The name ends at the first '=', so the value may itself contain '='; "A=B=C" sets A
            // to "B=C".
            string name = setting.Substring(0, setting.IndexOf('='));
            var browsable = new Attribute[] { BrowsableAttribute.Yes };
            var properties = targets.SelectMany(t => TypeDescriptor.GetProperties(t, browsable)
                .Cast<PropertyDescriptor>().Where(p => !p.IsReadOnly).Select(p => Tuple.Create(t, p))).ToList();
            var property = properties.FirstOrDefault(p => p.Item2.Name == name);
            if (property == null)
                throw new Exception("Unknown setting " + name + ". Settings: " +
                    string.Join(", ", properties.Select(p => p.Item2.Name)));
            // The property's own TypeConverter parses the text with the invariant culture, so
            // "Delay=2.5" on a double property gives 2.5 whatever the local decimal sign is.
            var value = property.Item2.Converter.ConvertFromInvariantString(setting.Substring(name.Length + 1));
            property.Item2.SetValue(property.Item1, value);
        }

        private static void CheckFileType(FileInfo file, IList<FileTypeInfo> types, string kind)
        {
            // FileInfo.Extension keeps the dot and is empty when the name has none. The match
            // ignores case, so an upper-case extension matches a lower-case registered one.
            string extension = file.Extension.TrimStart('.');
            if (!types.Any(t => string.Equals(t.Extension, extension, StringComparison.OrdinalIgnoreCase)))
                throw new Exception("Unknown file type: " + file.Name + ". " + kind + " types: " +
                    string.Join(", ", types.Select(t => "." + t.Extension + " (" + t.Description + ")")));
        }

        private static string Names(IEnumerable<BaseInfo> infos)
        {
            return string.Join(", ", infos.Select(i => "\"" + i.Name + "\""));
        }

        private static string MemoryNames(DeviceInfo device)
        {
            return string.Join(", ", device.Memory.Select(m => m.Name + " (" + m.MemorySize + " bytes)"));
        }
    }
}
