using System;

namespace Meldatec.McuFusion.Common
{
    /// <summary>
    /// Provides information about memory block within a particular device.
    /// </summary>
    [Serializable]
    public class MemoryClassInfo
    {
        /// <summary>
        /// Initializes a new instance of <see cref="MemoryClassInfo"/> class.
        /// </summary>
        /// <param name="name">Memory class name. Must be unique within device.</param>
        /// <param name="memorySize">Memory size in bytes.</param>
        /// <param name="pageSize">Memory page size in bytes.</param>
        public MemoryClassInfo(string name, int memorySize, int pageSize)
            :this(name, memorySize, pageSize, 0xff)
        {}

        /// <summary>
        /// Initializes a new instance of <see cref="MemoryClassInfo"/> class.
        /// </summary>
        /// <param name="name">Memory class name. Must be unique within device.</param>
        /// <param name="memorySize">Memory size in bytes.</param>
        /// <param name="pageSize">Memory page size in bytes.</param>
        /// <param name="emptyValue">Memory byte value for erased memory page.</param>
        public MemoryClassInfo(string name, int memorySize, int pageSize, byte emptyValue)
            : this(name, memorySize, pageSize, emptyValue, true, true, true)
        { }

        /// <summary>
        /// Initializes a new instance of <see cref="MemoryClassInfo"/> class.
        /// </summary>
        /// <param name="name">Memory class name. Must be unique within device.</param>
        /// <param name="memorySize">Memory size in bytes.</param>
        /// <param name="pageSize">Memory page size in bytes.</param>
        /// <param name="canRead">Indicates whether read operation is supported.</param>
        /// <param name="canWrite">Indicates whether write operation is supported.</param>
        /// <param name="canErase">Indicates whether page erase operation is supported.</param>
        public MemoryClassInfo(string name, int memorySize, int pageSize, byte emptyValue, bool canRead, bool canWrite, bool canErase)
        {
            // Name must be non-empty and both sizes positive; PageSize above zero keeps PageCount
            // from dividing by zero. Name uniqueness within the device is not checked here.
            Assert.NotNullOrEmpty(name, "name");
            Assert.Greater(memorySize, "memorySize", 0);
            Assert.Greater(pageSize, "pageSize", 0);

            Name = name;
            MemorySize = memorySize;
            PageSize = pageSize;
            // The shorter constructors pass 0xff here and true for all three flags below.
            EmptyValue = emptyValue;
            CanRead = canRead;
            CanWrite = canWrite;
            CanErase = canErase;
        }

        /// <summary>
        /// Gets a memory class name. Must be unique within the device.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets a memory size in bytes.
        /// </summary>
        public int MemorySize { get; private set; }

        /// <summary>
        /// Gets a memory page size in bytes.
        /// </summary>
        public int PageSize { get; private set; }

        /// <summary>
        /// Gets a pages count.
        /// </summary>
        public int PageCount
        {
            // Integer division drops a partial page: 1000 bytes with 64-byte pages give 15 pages,
            // leaving 40 bytes uncounted. A page larger than the memory gives 0.
            get { return MemorySize / PageSize; } 
        }

        /// <summary>
        /// Gets a byte value that indicates erased (empty) memory block.
        /// </summary>
        public byte EmptyValue { get; private set; }

        /// <summary>
        /// Gets a value indicating whether momory block could be read.
        /// </summary>
        public bool CanRead { get; private set; }

        /// <summary>
        /// Gets a value indicating whether momory block could be written.
        /// </summary>
        public bool CanWrite { get; private set; }

        /// <summary>
        /// Gets a value indicating whether memory block's pages could be erased.
        /// </summary>
        public bool CanErase { get; private set; }
    }
}
