using System.ComponentModel;

namespace Meldatec.McuFusion.Common
{
    /// <summary>
    /// Lets a memory operation running on a <see cref="BackgroundWorker"/> see cancellation and
    /// report progress.
    /// </summary>
    public class AsyncContext
    {
        private readonly BackgroundWorker worker;
        private readonly DoWorkEventArgs args;

        public AsyncContext(BackgroundWorker worker, DoWorkEventArgs args)
        {
            this.worker = worker;
            this.args = args;
        }

        public bool CancellationPending
        {
            get { return worker.CancellationPending; }
        }

        /// <summary>
        /// Set to true when the operation stops because of a cancellation request.
        /// </summary>
        public bool Cancel
        {
            get { return args.Cancel; }
            set { args.Cancel = value; }
        }

        public void ReportProgress(int percentProgress)
        {
            worker.ReportProgress(percentProgress);
        }
    }
}
