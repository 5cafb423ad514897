/*
 * Identifies a file type by its extension, stored without leading dots, plus a display description
 * that falls back to a pattern such as "*.hex files". Equality and hash codes use the extension
 * alone, compared case-insensitively, which is what lets FileFactory use it as a dictionary key.
 */
using System;
using Meldatec.McuFusion.Common;

namespace Meldatec.McuFusion.Files {
    public sealed class FileTypeInfo {
        private readonly string extension;
        private readonly string description;

        public FileTypeInfo(string extension) : this(extension, null) {
        }

        public FileTypeInfo(string extension, string description) {
            // Trimming runs before the emptiness check, so "." is rejected the same way as "".
            extension = extension.TrimStart('.');
            Assert.NotNullOrEmpty(extension, "extension");

            this.extension = extension;
            this.description = string.IsNullOrEmpty(description)
                ? string.Format("*.{0} files", extension)
                : description;
        }

        public string Extension {
            get { return extension; }
        }

        public string Description {
            get { return description; }
        }

        public override bool Equals(object obj) {
            FileTypeInfo other = obj as FileTypeInfo;
            if (other == null) {
                return false;
            }
            return Comparer.Equals(extension, other.extension);
        }

        /// <summary>
        /// This uses the same comparer as Equals, so "BIN" and "bin" land in the same hash bucket.
        /// </summary>
        public override int GetHashCode() {
            return Comparer.GetHashCode(extension);
        }

        private static StringComparer Comparer {
            get { return StringComparer.InvariantCultureIgnoreCase; }
        }
    }
}
