using System;
using System.Collections.Generic;

namespace Meldatec.McuFusion.Files {
    /// <summary>
    /// Writes a whole image whose list index is the memory address.
    /// </summary>
    public interface IFileWriter : IDisposable {
        /// <summary>
        /// The default value for locations that are not present in the data.
        /// </summary>
        byte DefaultValue {
            // Fill value for missing locations; writers may ignore it when there are no gaps.
            get; set;
        }

        void WriteAll(IList<byte> data);
    }
}
