/*
 * Parses Intel HEX text into a flat byte image. ReadAll reads ASCII lines in order and hands each
 * one to ProcessLine, which validates the header and dispatches on record type. Data records place
 * their bytes at the segment base plus the record address, filling gaps with DefaultValue and
 * overwriting bytes already placed. Segment records set the base for later data records. Reading
 * stops at the end-of-file record or the end of the text, and malformed lines raise
 * FileFormatException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Globalization;
using Meldatec.McuFusion.Common;

namespace Meldatec.McuFusion.Files {
    public class IntelHexFileReader : IFileReader {
        private const byte dataRecord = 0x00;
        private const byte eofRecord = 0x01;
        private const byte segRecord = 0x02;

        /// <summary>
        /// Holds the base address from the last segment record. It is zero until a segment record
        /// is seen and is not reset between ReadAll calls.
        /// </summary>
        private int offset;
        private readonly StreamReader reader;

        public IntelHexFileReader(Stream stream) {
            Assert.NotNull(stream, "stream");
            if (!stream.CanRead) {
                throw new System.ArgumentException("The stream cannot be read.", "stream");
            }

            if (!stream.CanSeek) {
                throw new System.ArgumentException("The stream cannot be seeked.", "stream");
            }

            this.reader = new StreamReader(stream, Encoding.ASCII);
        }

        public void Dispose() {
            reader.Dispose();
        }

        /// <summary>
        /// The default value for locations that are not present in the data.
        /// </summary>
        public byte DefaultValue {
            get; set;
        }

        public IList<byte> ReadAll() {
            // The capacity is only a preallocation hint, since each data byte takes two hex
            // characters; the list still grows as needed.
            List<byte> data = new List<byte>((int) (reader.BaseStream.Length/3));
            string line;
            while ((line = reader.ReadLine()) != null) {
                if (!ProcessLine(line, data)) {
                    break;
                }
            }

            return data;
        }

        private bool ProcessLine(string line, List<byte> data) {
            // The shortest record is 11 characters: a colon, two length digits, four address
            // digits, two type digits and two checksum digits.
            if (line.Length < 7 + 2 + 2 || line[0] != ':') {
                throw new FileFormatException();
            }

            try {
                var length = byte.Parse(line.Substring(1, 2), NumberStyles.HexNumber);
                var address = ushort.Parse(line.Substring(3, 4), NumberStyles.HexNumber);
                var type = byte.Parse(line.Substring(7, 2), NumberStyles.HexNumber);
                switch (type) {
                    case dataRecord:
                        ProcessDataRecord(line, data, length, address);
                        return true;
                    case eofRecord:
                        return false;
                    case segRecord:
                        ProcessSegmentRecord(line, data, length, address);
                        return true;
                    default:
                        throw new FileFormatException();
                }
            }
            catch(FileFormatException) {
                throw;
            }
            catch(Exception exception) {
                // Parse failures, such as bad hex digits or a Substring running past the end, are
                // wrapped so callers see only FileFormatException.
                throw new FileFormatException("The file has invalid format.", exception);
            }
        }

        private void ProcessDataRecord(string line, List<byte> data, byte length, ushort addr) {
            // The checksum starts with the length and both address bytes; the type byte is zero,
            // so it is left out. For example, length 0x10 at address 0x0100 gives 0x10 + 0x00 +
            // 0x01 = 0x11.
            byte checksum = (byte)(length + (byte) addr + (byte) (addr >> 8));
            if (line.Length != 2*length + 7 + 2 + 2) {
                throw new FileFormatException();
            }

            // For example, a segment of 0x0100 gives a base of 0x1000, so record address 0x0020
            // maps to index 0x1020. If the list holds 0x1000 bytes, 0x20 default bytes are
            // appended first.
            var address = offset + addr;
            if (address > data.Count) {
                data.AddRange(GetDefaults(address - data.Count));
            }

            for (int i = 0; i < length; i++) {
                byte value = byte.Parse(line.Substring(i*2 + 7 + 2, 2), NumberStyles.HexNumber);
                // Indexes past the end are appended and earlier ones are overwritten, so the later
                // record wins where records overlap.
                if (address >= data.Count) {
                    data.Add(value);
                }
                else {
                    data[address] = value;
                }

                ++address;
                checksum += value;
            }

            // Adding the stored two's-complement checksum must wrap the byte sum to exactly zero.
            checksum += byte.Parse(line.Substring(line.Length - 2, 2), NumberStyles.HexNumber);
            if (checksum != 0) {
                throw new FileFormatException();
            }
        }

        private void ProcessSegmentRecord(string line, List<byte> data, byte length, ushort addr) {
            if (length != 2 || addr != 0 || line.Length != 15) {
                throw new FileFormatException();
            }

            ushort segment = ushort.Parse(line.Substring(7 + 2, 4), NumberStyles.HexNumber);
            // The record type, unlike that of data records, does add to the checksum.
            byte checksum = (byte) (segRecord + length + (byte) segment + (byte) (segment >> 8));
            checksum += byte.Parse(line.Substring(line.Length - 2, 2), NumberStyles.HexNumber);
            if (checksum != 0) {
                throw new FileFormatException();
            }

            // The segment value times 16; for example, 0x1000 sets a base of 0x10000.
            offset = segment << 4;
        }

        private IEnumerable<byte> GetDefaults(int count) {
            for(int i = 0; i < count; i++) {
                yield return DefaultValue;
            }
        }
    }
}
