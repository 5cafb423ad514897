using System.Collections.Generic;
using System.IO;
using Meldatec.McuFusion.Common;

namespace Meldatec.McuFusion.Files {
    /// <summary>
    /// Reads a whole file as a flat image; every byte is present, so DefaultValue has no effect.
    /// </summary>
    public class BinaryFileReader : IFileReader {
        private readonly Stream stream;

        public BinaryFileReader(Stream stream) {
            Assert.NotNull(stream, "stream");
            if (!stream.CanRead) {
                throw new System.ArgumentException("The stream cannot be read.", "stream");
            }
            if (!stream.CanSeek) {
                throw new System.ArgumentException("The stream cannot be seeked.", "stream");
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

        public IList<byte> ReadAll() {
            // The array is sized from the stream length, so the stream must be seekable; reading
            // goes on until it is full or the stream ends.
            byte[] data = new byte[stream.Length];
            stream.ReadAtLeast(data, data.Length, false);
            return data;
        }
    }
}
