/*
 * Tests the file readers and writers that FileFactory picks by extension. The cases cover how
 * Intel HEX segment addresses place data and how gaps are filled, binary reads over whole and
 * trickled streams, a binary write over a longer file, malformed HEX lines, and the registry's
 * rules for registering and listing types.
 */
using System;
using System.IO;
using System.Linq;
using Meldatec.McuFusion.Files;
using Xunit;

namespace Meldatec.McuFusion.Tests
{
    public class FilesTests
    {
        [Fact]
        public void HexReadPlacesSegmentsAndFillsGapsWithTheDefaultValue()
        {
            string path = TestFiles.Path("image.hex");
            // The type 2 record sets segment 0x0001, which puts the base at 0x10. Data 03 at
            // 0x0002 therefore lands at 0x12, and addresses 2 to 17 are filled with 0xAA. The
            // record after the type 1 end record is not in the expected data.
            File.WriteAllLines(path, new[]
            {
                TestFiles.Record(0, 0x0000, 0x01, 0x02),
                TestFiles.Record(2, 0x0000, 0x00, 0x01),
                TestFiles.Record(0, 0x0002, 0x03),
                TestFiles.Record(1, 0x0000),
                TestFiles.Record(0, 0x0100, 0x04)
            });

            using (var reader = FileFactory.CreateReader(new FileInfo(path), 0xAA))
            {
                var data = reader.ReadAll();
                // 2 bytes, then 16 fill bytes, then 0x03 at offset 18.
                var expected = new byte[] { 0x01, 0x02 }.Concat(Enumerable.Repeat((byte) 0xAA, 16)).Concat(new byte[] { 0x03 });
                Assert.Equal(expected, data);
            }
        }

        [Fact]
        public void BinReadGivesTheFileBytes()
        {
            // The upper-case ".BIN" still selects the binary reader, so extensions are matched
            // without regard to case.
            string path = TestFiles.Path("image.BIN");
            var bytes = TestFiles.Random(5000, 1);
            File.WriteAllBytes(path, bytes);

            using (var reader = FileFactory.CreateReader(new FileInfo(path), 0xFF))
                Assert.Equal(bytes, reader.ReadAll());
            // The trickle stream returns at most 4 bytes per Read, so ReadAll has to loop to the
            // end of the stream.
            using (var reader = new BinaryFileReader(new TrickleStream(bytes)))
                Assert.Equal(bytes, reader.ReadAll());
        }

        [Fact]
        public void BinSavedOverALongerFileReplacesIt()
        {
            string path = TestFiles.Path("image.bin");
            // The old file is 10000 bytes and the new image is 4097. Reading back exactly 4097
            // bytes shows the old tail is removed.
            File.WriteAllBytes(path, TestFiles.Random(10000, 2));
            var image = TestFiles.Random(4097, 3);

            using (var writer = FileFactory.CreateWriter(new FileInfo(path), 0xFF))
                writer.WriteAll(image);

            using (var reader = FileFactory.CreateReader(new FileInfo(path), 0xFF))
                Assert.Equal(image, reader.ReadAll());
        }

        /// <summary>
        /// The lines are, in order: a checksum that does not match, a line too short to hold a
        /// checksum, a line without the leading colon, a type 3 record with a stray byte, and a
        /// non-hex digit.
        /// </summary>
        [Theory]
        [InlineData(":0200000001020A")]
        [InlineData(":00000001")]
        [InlineData("0000000001FF")]
        [InlineData(":0000000300FD")]
        [InlineData(":02000000010G00")]
        public void MalformedHexFailsWithFileFormatException(string line)
        {
            string path = TestFiles.Path("bad.hex");
            File.WriteAllText(path, line + "\n");

            using (var reader = FileFactory.CreateReader(new FileInfo(path), 0xFF))
                Assert.Throws<FileFormatException>(() => reader.ReadAll());
        }

        [Fact]
        public void RegistryRefusesUnknownDuplicateAndForeignTypes()
        {
            Assert.Throws<InvalidOperationException>(() => FileFactory.CreateReader(new FileInfo(TestFiles.Path("image.srec")), 0xFF));
            Assert.Throws<InvalidOperationException>(() => FileFactory.CreateWriter(new FileInfo(TestFiles.Path("image.hex")), 0xFF));
            // "HEX" clashes with the registered "hex" reader, and ".bin" on the next line clashes
            // with "bin", so case and a leading dot are ignored.
            Assert.Throws<InvalidOperationException>(() => FileFactory.RegisterReader("HEX", "Again", typeof(IntelHexFileReader)));
            Assert.Throws<InvalidOperationException>(() => FileFactory.RegisterWriter(".bin", "Again", typeof(BinaryFileWriter)));
            // A type of the wrong direction is an ArgumentException, unlike a duplicate, which is
            // an InvalidOperationException.
            Assert.Throws<ArgumentException>(() => FileFactory.RegisterReader("txt", "Text", typeof(BinaryFileWriter)));
            Assert.Throws<ArgumentException>(() => FileFactory.RegisterWriter("txt", "Text", typeof(BinaryFileReader)));

            // The order of the readable types is part of the expected result.
            Assert.Equal(new[] { "bin", "hex", "eep" }, FileFactory.GetReadableFileTypes().Select(t => t.Extension));
            Assert.Equal(new[] { "bin" }, FileFactory.GetWritableFileTypes().Select(t => t.Extension));
        }
    }
}
