namespace Meldatec.McuFusion.Common
{
    /// <summary>
    /// Represents a physical interface (a port) the hardware adapters communicate through.
    /// </summary>
    public interface IHardwareInterface
    {
        /// <summary>
        /// Gets the <see cref="HardwareInterfaceInfo"/> that describes this interface.
        /// </summary>
        HardwareInterfaceInfo Info { get; }

        void Open();

        void Close();
    }
}
