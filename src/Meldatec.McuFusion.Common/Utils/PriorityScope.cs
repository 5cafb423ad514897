/*
 * Raises the process priority class and the current thread's priority for the span of a using
 * block, then restores the values in force when the scope was created.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace Meldatec.McuFusion.Common.Utils
{
    public class PriorityScope:IDisposable
    {
        /// <summary>
        /// Each read creates a new scope and applies the change at once, so it must be disposed.
        /// </summary>
        public static PriorityScope Realtime {
            get { return new PriorityScope(ProcessPriorityClass.RealTime, ThreadPriority.Highest); }
        }

        public PriorityScope(ProcessPriorityClass processPriority, ThreadPriority threadPriority) {
            this.currentProcess = Process.GetCurrentProcess();
            this.prevProcessPriority = currentProcess.PriorityClass;
            this.prevThreadPriority = Thread.CurrentThread.Priority;

            currentProcess.PriorityClass = processPriority;
            Thread.CurrentThread.Priority = threadPriority;
        }

        private readonly Process currentProcess;
        private readonly ProcessPriorityClass prevProcessPriority;
        private readonly ThreadPriority prevThreadPriority;

        public void Dispose() {
            // Acts on whichever thread calls Dispose, so dispose on the creating thread.
            Thread.CurrentThread.Priority = prevThreadPriority;
            currentProcess.PriorityClass = prevProcessPriority;
        }
    }
}
