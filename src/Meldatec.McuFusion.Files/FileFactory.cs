/*
 * Keeps a registry mapping file extensions to reader and writer types and builds instances from
 * it. The static constructor registers the built-in types. CreateReader and CreateWriter look up a
 * type by the file's extension, open the file, and pass the stream to that type's constructor
 * through reflection, then set DefaultValue. Keys compare by extension alone, ignoring case, so
 * descriptions play no part in lookup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Meldatec.McuFusion.Common;

namespace Meldatec.McuFusion.Files {
		public static class FileFactory {
        private static readonly Dictionary<FileTypeInfo, Type> readers;
        private static readonly Dictionary<FileTypeInfo, Type> writers;

        static FileFactory() {
            readers = new Dictionary<FileTypeInfo, Type>();
            writers = new Dictionary<FileTypeInfo, Type>();

            // hex and eep map to the same reader type. Only bin gets a writer, so
            // GetWritableFileTypes returns one entry unless more are registered.
            RegisterReader("bin", "Flat Binary Files", typeof (BinaryFileReader));
            RegisterReader("hex", "Hex Files", typeof (IntelHexFileReader));
            RegisterReader("eep", "EEPROM Hex Files", typeof (IntelHexFileReader));

            RegisterWriter("bin", "Flat Binary File", typeof (BinaryFileWriter));
        }

        public static void RegisterReader(string extension, string description, Type readerType) {
            RegisterReader(new FileTypeInfo(extension, description), readerType);
        }

        public static void RegisterReader(FileTypeInfo fileType, Type readerType) {
            Assert.NotNull(fileType, "fileType");
            Assert.NotNull(readerType, "readerType");

            // Only the interface is checked here. A type without a public constructor taking a
            // Stream passes this check but makes Activator.CreateInstance throw later.
            if (!typeof (IFileReader).IsAssignableFrom(readerType)) {
                throw new ArgumentException("The readerType does not implement IFileReader", "readerType");
            }
            // The duplicate check uses the extension alone, so registering "HEX" after "hex"
            // throws even with a different description.
            if (readers.ContainsKey(fileType)) {
                throw new InvalidOperationException("The reader for this extension is already registered.");
            }

            readers.Add(fileType, readerType);
        }


        /// <summary>
        /// Returns a new list, so callers cannot change the registry through it.
        /// </summary>
        public static IList<FileTypeInfo> GetReadableFileTypes() {
            return new List<FileTypeInfo>(readers.Keys);
        }

        public static IFileReader CreateReader(FileInfo file, byte defaultValue) {
            Assert.NotNull(file, "file");

            // file.Extension includes the leading dot, which FileTypeInfo trims off. A file with
            // no extension yields an empty string, which fails the FileTypeInfo constructor's
            // NotNullOrEmpty check before any lookup.
            var info = new FileTypeInfo(file.Extension);
            if (!readers.ContainsKey(info)) {
                throw new InvalidOperationException("Unknown file type.");
            }

            // The stream is handed to the reader's constructor, and the reader's Dispose closes
            // it.
            var stream = file.OpenRead();
            Type type = readers[info];
            var reader = (IFileReader) Activator.CreateInstance(type, stream);
            reader.DefaultValue = defaultValue;
            return reader;
        }

        public static void RegisterWriter(string extension, string description, Type writerType) {
            RegisterWriter(new FileTypeInfo(extension, description), writerType);
        }

        public static void RegisterWriter(FileTypeInfo fileType, Type writerType) {
            Assert.NotNull(fileType, "fileType");
            Assert.NotNull(writerType, "writerType");

            if (!typeof (IFileWriter).IsAssignableFrom(writerType)) {
                throw new ArgumentException("The writerType does not implement IFileWriter", "writerType");
            }
            if (writers.ContainsKey(fileType)) {
                throw new InvalidOperationException("The writer for this extension is already registered.");
            }

            writers.Add(fileType, writerType);
        }

        public static IList<FileTypeInfo> GetWritableFileTypes() {
            return new List<FileTypeInfo>(writers.Keys);
        }

        /// <summary>
        /// The writer owns the opened stream.
        /// </summary>
        public static IFileWriter CreateWriter(FileInfo file, byte defaultValue) {
            Assert.NotNull(file, "file");

            var info = new FileTypeInfo(file.Extension);
            if (!writers.ContainsKey(info)) {
                throw new InvalidOperationException("Unknown file type.");
            }

            // FileMode.Create truncates an existing file as soon as it is opened, before anything
            // is written.
            var stream = file.Open(FileMode.Create, FileAccess.Write);
            Type type = writers[info];
            var writer = (IFileWriter) Activator.CreateInstance(type, stream);
            writer.DefaultValue = defaultValue;
            return writer;
        }
    }
}
