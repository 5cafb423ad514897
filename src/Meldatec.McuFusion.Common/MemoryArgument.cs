using System.IO;

namespace Meldatec.McuFusion.Common
{
    /// <summary>
    /// Carries the memory class and, for read and write, the stream of a memory operation; erase
    /// has a null stream.
    /// </summary>
    public class MemoryArgument
    {
        public MemoryArgument(MemoryClassInfo memory, Stream stream)
        {
            Memory = memory;
            Stream = stream;
        }

        public MemoryClassInfo Memory { get; private set; }

        public Stream Stream { get; private set; }
    }
}
