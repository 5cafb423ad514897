namespace Meldatec.McuFusion.Common
{
    /// <summary>
    /// Builds an instance of T.
    /// </summary>
    /// <typeparam name="T">A type of an instance the builder builds.</typeparam>
    public interface IBuilder<T>
    {
        T Build();
    }
}
