namespace Meldatec.McuFusion.Common
{
    /// <summary>
    /// Represents a protocol adapter working on top of a hardware interface.
    /// </summary>
    public interface IHardwareAdapter
    {
        /// <summary>
        /// Gets the <see cref="HardwareAdapterInfo"/> that describes this adapter.
        /// </summary>
        HardwareAdapterInfo Info { get; }

        void Open();

        void Close();
    }
}
