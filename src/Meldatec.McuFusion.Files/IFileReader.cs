using System;
using System.Collections.Generic;

namespace Meldatec.McuFusion.Files {
    /// <summary>
    /// Reads a whole image as a list whose index is the memory address.
    /// </summary>
    public interface IFileReader : IDisposable {
        /// <summary>
        /// The default value for locations that are not present in the data.
        /// </summary>
        byte DefaultValue {
            // Must be set before ReadAll so gaps are filled with it.
            get; set;
        }

        IList<byte> ReadAll();
    }
}
