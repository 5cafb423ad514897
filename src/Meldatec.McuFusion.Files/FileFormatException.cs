using System;
using System.Runtime.Serialization;

namespace Meldatec.McuFusion.Files {
    /// <summary>
    /// This exception is thrown when error occur during reading 
    /// the input file
    /// </summary>
    [Serializable]
    public class FileFormatException : Exception {
				/// <summary>
				/// Parameterless form uses a fixed generic message.
				/// </summary>
				public FileFormatException() : this("The file has invalid format.")
				{
				}
        public FileFormatException(string message) : base(message) {
        }

        public FileFormatException(string message, Exception inner) : base(message, inner) {
        }

        /// <summary>
        /// Needed so the exception can be deserialized, as required for [Serializable] exceptions.
        /// </summary>
        protected FileFormatException(
            SerializationInfo info,
            StreamingContext context) : base(info, context) {
        }
    }
}
