/*
 * Mirrors each MemoryClassInfo property as a settable one, giving a builder a mutable form of a
 * memory class to fill before Build.
 */
namespace Meldatec.McuFusion.Common
{
    public abstract class MemoryClassInfoSurrogateBase<T> : BuilderBase<T>
        where T : MemoryClassInfo
    {
        public string Name { get; set; }
        public int MemorySize { get; set; }
        public int PageSize { get; set; }
        public byte EmptyValue { get; set; }
        public bool CanRead { get; set; }
        public bool CanWrite { get; set; }
        public bool CanErase { get; set; }
    }
}
