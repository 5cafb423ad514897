using System;
using System.ComponentModel;
using System.IO;

namespace Meldatec.McuFusion.Common
{
    /// <summary>
    /// Represents a programmer of a particular device. Memory operations run asynchronously and
    /// end with <see cref="AsyncCompleted"/>.
    /// </summary>
    public interface IProgrammer : IDisposable
    {
        ProgrammerInfo Info { get; }

        void Open();

        void Close();

        void CancelAsync();

        void EraseMemoryAsync(MemoryClassInfo memory);

        void ReadMemoryAsync(Stream output, MemoryClassInfo memory);

        void WriteMemoryAsync(Stream input, MemoryClassInfo memory);

        event AsyncCompletedEventHandler AsyncCompleted;

        event ProgressChangedEventHandler ProgressChanged;
    }
}
