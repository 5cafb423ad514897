/*
 * Runs each memory operation of a programmer on a BackgroundWorker that Open creates, and turns
 * the worker's progress and completion into the ProgressChanged and AsyncCompleted events. The
 * erase, read and write calls pack the matching abstract Do method with a MemoryArgument into a
 * tuple. The DoWork handler unpacks that tuple and runs the method with an AsyncContext.
 */
using System;
using System.ComponentModel;
using System.IO;

namespace Meldatec.McuFusion.Common
{
    /// <summary>
    /// Provides a base class for programmers: runs erase, read and write on one BackgroundWorker.
    /// Only one operation may run at a time, and Open must be called before any of them.
    /// </summary>
    [Serializable]
    public abstract class ProgrammerBase<TMcu, TInfo, TAdapter> : IProgrammer
        where TMcu : DeviceInfo
        where TInfo : ProgrammerInfo
        where TAdapter : IHardwareAdapter
    {
        /// <summary>
        /// Not serialized, so a deserialized programmer has no worker until Open builds one.
        /// </summary>
        [NonSerialized]
        private BackgroundWorker worker;
        private readonly object syncRoot = new object();

        protected ProgrammerBase(TMcu device, TInfo info, TAdapter adapter)
        {
            Device = device;
            Info = info;
            Adapter = adapter;
        }

        [Browsable(false)]
        public TMcu Device { get; private set; }

        [Browsable(false)]
        public TAdapter Adapter { get; private set; }

        #region IProgrammer Members

        [Browsable(false)]
        public ProgrammerInfo Info { get; private set; }

        public void Open()
        {
            lock (syncRoot)
            {
                worker = new BackgroundWorker();
                worker.WorkerReportsProgress = true;
                worker.WorkerSupportsCancellation = true;
                worker.ProgressChanged += (s, e) => OnProgressChanged(e);
                worker.RunWorkerCompleted += (s, e) => OnAsyncCompleted(e);
                // Runs on a thread-pool thread. An exception thrown by the Do method reaches
                // AsyncCompleted as Error, and setting context.Cancel makes the operation report
                // Cancelled.
                worker.DoWork += (s, e) =>
                {
                    var operation = (Tuple<Action<MemoryArgument, AsyncContext>, MemoryArgument>) e.Argument;
                    operation.Item1(operation.Item2, new AsyncContext(worker, e));
                };

                // The adapter is opened before DoOpen, so a subclass may talk to the device there.
                Adapter.Open();
                DoOpen();
            }
        }

        public void Close()
        {
            lock (syncRoot)
            {
                // Null when Open was never called; in that case only the adapter is closed.
                if (worker != null)
                {
                    if (worker.IsBusy)
                        throw new InvalidOperationException("Cannot close the programmer while performing operation.");

                    worker.Dispose();
                }

                Adapter.Close();
            }
        }

        /// <summary>
        /// Only raises a flag: the running Do method must poll context.CancellationPending and set
        /// context.Cancel for the operation to end as cancelled.
        /// </summary>
        public void CancelAsync()
        {
            worker.CancelAsync();
        }

        public void EraseMemoryAsync(MemoryClassInfo memory)
        {
            Run(DoEraseMemory, new MemoryArgument(memory, null));
        }

        public void ReadMemoryAsync(Stream output, MemoryClassInfo memory)
        {
            Run(DoReadMemory, new MemoryArgument(memory, output));
        }

        public void WriteMemoryAsync(Stream input, MemoryClassInfo memory)
        {
            Run(DoWriteMemory, new MemoryArgument(memory, input));
        }

        public event AsyncCompletedEventHandler AsyncCompleted;
        public event ProgressChangedEventHandler ProgressChanged;

        #endregion
        #region IDisposable Members

        /// <summary>
        /// Close runs first, so disposing during an operation throws before the adapter is
        /// disposed.
        /// </summary>
        public void Dispose()
        {
            Close();
            var disposable = Adapter as IDisposable;
            if (disposable != null)
                disposable.Dispose();
        }

        #endregion

        /// <summary>
        /// Called by Open after the adapter has been opened.
        /// </summary>
        protected abstract void DoOpen();

        protected abstract void DoReadMemory(MemoryArgument arg, AsyncContext context);

        protected abstract void DoWriteMemory(MemoryArgument arg, AsyncContext context);

        protected abstract void DoEraseMemory(MemoryArgument arg, AsyncContext context);

        private void Run(Action<MemoryArgument, AsyncContext> operation, MemoryArgument arg)
        {
            // BackgroundWorker throws InvalidOperationException when it is already busy, which
            // keeps operations to one at a time.
            worker.RunWorkerAsync(Tuple.Create(operation, arg));
        }

        private void OnAsyncCompleted(AsyncCompletedEventArgs e)
        {
            AsyncCompletedEventHandler eh = AsyncCompleted;
            if (eh != null)
                eh(this, e);
        }

        private void OnProgressChanged(ProgressChangedEventArgs e)
        {
            ProgressChangedEventHandler eh = ProgressChanged;
            if (eh != null)
                eh(this, e);
        }
    }
}
