/*
 * Writes a byte list to a writable, seekable stream as a flat binary image and closes that stream
 * on Dispose. DefaultValue is stored but not read by this class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Meldatec.McuFusion.Common;

namespace Meldatec.McuFusion.Files {
    public class BinaryFileWriter : IFileWriter {
        private readonly Stream stream;

        public BinaryFileWriter(Stream stream) {
            Assert.NotNull(stream, "stream");
            if (!stream.CanWrite) {
                throw new ArgumentException("The stream cannot be written to.", "stream");
            }
            if (!stream.CanSeek) {
                throw new ArgumentException("The stream cannot be seeked.", "stream");
            }

            this.stream = stream;
        }

        public void Dispose() {
            stream.Close();
        }

        /// <summary>
        /// The default value for locations that are not present in the data.
        /// </summary>
        public byte DefaultValue {
            get; set;
        }

        /// <summary>
        /// Each pass copies the next slice into a new array, because Stream.Write takes an array.
        /// For example, 10000 bytes go out as 4096, 4096 and 1808. An empty list writes nothing,
        /// and bytes start at the stream's current position.
        /// </summary>
        public void WriteAll(IList<byte> data) {
            const int chunkSize = 4096;
            for (int offset = 0; offset < data.Count; offset += chunkSize) {
                int length = Math.Min(chunkSize, data.Count - offset);
                byte[] chunk = new byte[length];
                for (int i = 0; i < length; i++) {
                    chunk[i] = data[offset + i];
                }
                stream.Write(chunk, 0, chunk.Length);
            }
        }
    }
}
