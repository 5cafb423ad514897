/*
 * Helpers shared by the tests. They provide fresh temporary paths, Intel HEX record lines, seeded
 * random data, and Run, which waits on a programmer's asynchronous operation until it completes.
 * Read and Write wrap Run and rethrow any error from the completion event. TrickleStream caps each
 * read at four bytes so that callers must loop over short reads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using Meldatec.McuFusion.Common;

namespace Meldatec.McuFusion.Tests
{
    /// <summary>
    /// Temporary files, Intel HEX records and a wait for a programmer's AsyncCompleted.
    /// </summary>
    internal static class TestFiles
    {
        public static string Path(string name)
        {
            // Each call gets its own folder named by a new GUID, so tests never share a file; the
            // folders are not deleted.
            string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "mcufusion-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return System.IO.Path.Combine(dir, name);
        }

        public static string Record(byte type, int address, params byte[] data)
        {
            // Length, high and low address bytes, then type; only the low 16 bits of the address
            // are written.
            var bytes = new List<byte> { (byte) data.Length, (byte) (address >> 8), (byte) address, type };
            bytes.AddRange(data);
            // The checksum is the negated byte sum, so all the bytes add to zero. For Record(1, 0)
            // the sum is 1 and the checksum is FF, giving ":00000001FF".
            bytes.Add((byte) -bytes.Sum(b => b));
            return ":" + string.Concat(bytes.Select(b => b.ToString("X2")));
        }

        public static byte[] Random(int count, int seed)
        {
            var data = new byte[count];
            // A fixed seed gives the same bytes on every run, so a failure can be repeated.
            new Random(seed).NextBytes(data);
            return data;
        }

        /// <summary>
        /// Starts an operation, waits for AsyncCompleted and counts the ProgressChanged events.
        /// </summary>
        public static AsyncCompletedEventArgs Run(IProgrammer programmer, Action start, out int progress)
        {
            AsyncCompletedEventArgs completed = null;
            int reports = 0;
            using (var done = new ManualResetEventSlim())
            {
                // Interlocked is used because progress may be raised on another thread than the
                // one waiting.
                ProgressChangedEventHandler onProgress = (s, e) => Interlocked.Increment(ref reports);
                AsyncCompletedEventHandler onCompleted = (s, e) =>
                {
                    completed = e;
                    done.Set();
                };
                // Both handlers are attached before start, so an operation that completes at once
                // is still seen.
                programmer.ProgressChanged += onProgress;
                programmer.AsyncCompleted += onCompleted;
                start();
                // An operation that never completes fails the test after two minutes instead of
                // hanging it.
                if (!done.Wait(TimeSpan.FromMinutes(2)))
                    throw new TimeoutException();
                programmer.AsyncCompleted -= onCompleted;
                programmer.ProgressChanged -= onProgress;
            }
            progress = reports;
            return completed;
        }

        public static byte[] Read(IProgrammer programmer, MemoryClassInfo memory)
        {
            var output = new MemoryStream();
            int progress;
            var completed = Run(programmer, () => programmer.ReadMemoryAsync(output, memory), out progress);
            if (completed.Error != null)
                throw completed.Error;
            return output.ToArray();
        }

        public static void Write(IProgrammer programmer, MemoryClassInfo memory, byte[] data)
        {
            int progress;
            var completed = Run(programmer, () => programmer.WriteMemoryAsync(new TrickleStream(data), memory), out progress);
            if (completed.Error != null)
                throw completed.Error;
        }
    }

    /// <summary>
    /// Hands out at most four bytes a Read, as a pipe or network stream may.
    /// </summary>
    internal class TrickleStream : MemoryStream
    {
        public TrickleStream(byte[] data) : base(data) { }

        /// <summary>
        /// Giving fewer bytes than asked is allowed by Stream.Read, so readers that treat a short
        /// read as the end will miss data.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            return base.Read(buffer, offset, Math.Min(count, 4));
        }
    }
}
