using System;
using System.Threading.Tasks;

namespace Ixtarex.Util
{
    /// <summary>
    /// Shares one run of an asynchronous job between concurrent callers: RunTask starts the job
    /// only when none is running, and every caller awaits the same task. With keepResult, a run
    /// that succeeded is kept and handed to all later callers; a failed or cancelled run is never
    /// kept, so the next call starts again.
    /// </summary>
    public class SharedTask<T>
    {
        readonly object sync = new object();
        readonly bool keepResult;
        Task<T> current;

        public SharedTask(bool keepResult = false)
        {
            this.keepResult = keepResult;
        }

        public Task<T> RunTask(Func<Task<T>> start)
        {
            lock (sync)
            {
                if (current != null)
                {
                    bool reusable = !current.IsCompleted || (keepResult && current.Status == TaskStatus.RanToCompletion);
                    if (reusable)
                    {
                        return current;
                    }
                }
                Task<T> task;
                try
                {
                    task = start();
                }
                catch (Exception e)
                {
                    task = Task.FromException<T>(e);
                }
                current = task;
                return task;
            }
        }
    }
}
