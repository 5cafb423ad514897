namespace Meldatec.McuFusion.Common
{
    /// <summary>
    /// Builds a <see cref="MemoryClassInfo"/> from deserialized fields.
    /// </summary>
    public class MemoryClassInfoSurrogate : MemoryClassInfoSurrogateBase<MemoryClassInfo>
    {
        protected override MemoryClassInfo CreateInstance()
        {
            return new MemoryClassInfo(Name, MemorySize, PageSize, EmptyValue, CanRead, CanWrite, CanErase);
        }
    }
}
