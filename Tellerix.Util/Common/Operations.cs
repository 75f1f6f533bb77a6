using System;
using System.Diagnostics;
using System.Threading;

namespace Tellerix.Util.Common
{
    public interface ICancelableOperation
    {
        void Cancel();

        void CancelReset();
    }

    /// <summary>
    /// An operation that another thread may cancel; the operation calls CheckCanceled at safe
    /// points, which throws OperationCanceledException once Cancel was called.
    /// </summary>
    public abstract class CancelableOperation : ICancelableOperation
    {
        private volatile bool canceled;

        public virtual void Cancel()
        {
            canceled = true;
        }

        public virtual void CancelReset()
        {
            canceled = false;
        }

        public void CheckCanceled()
        {
            if (canceled)
                throw new OperationCanceledException();
        }
    }

    /// <summary>
    /// Tells whether a process of the given name runs; when watching, polls and raises
    /// ProcessChanged each time the process starts or ends.
    /// </summary>
    public sealed class ProcessWatcher : IDisposable
    {
        private const int PollMilliseconds = 2000;
        private readonly string processName;
        private readonly Timer timer;
        private volatile bool running;

        public ProcessWatcher(string processName, bool watch)
        {
            this.processName = processName;
            running = IsRunningNow();
            if (watch)
                timer = new Timer(Poll, null, PollMilliseconds, PollMilliseconds);
        }

        public event EventHandler ProcessChanged;

        public bool IsProcessRunning()
        {
            return running;
        }

        public void Refresh()
        {
            running = IsRunningNow();
        }

        public void Dispose()
        {
            if (timer != null)
                timer.Dispose();
        }

        private void Poll(object state)
        {
            bool wasRunning = running;
            Refresh();
            var handler = ProcessChanged;
            if (wasRunning != running && handler != null)
                handler(this, EventArgs.Empty);
        }

        private bool IsRunningNow()
        {
            var processes = Process.GetProcessesByName(processName);
            foreach (var process in processes)
                process.Dispose();
            return processes.Length > 0;
        }
    }
}
