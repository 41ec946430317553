using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Ixtarex.Util
{
    /// <summary>
    /// Task and cancellation helpers.
    /// </summary>
    public static class MoreAsync
    {
        /// <summary>
        /// Cancels the source and puts a new one in its place. Tokens taken from the old source stay
        /// cancelled; tokens taken afterwards come from the new source.
        /// </summary>
        public static void CancelAndRenew(ref CancellationTokenSource source)
        {
            var old = Interlocked.Exchange(ref source, new CancellationTokenSource());
            if (old != null)
            {
                old.Cancel();
                old.Dispose();
            }
        }

        /// <summary>
        /// Cancels and disposes the source and leaves null in its place.
        /// </summary>
        public static void CancelAndDispose(ref CancellationTokenSource source)
        {
            var old = Interlocked.Exchange(ref source, null);
            if (old != null)
            {
                old.Cancel();
                old.Dispose();
            }
        }

        /// <summary>
        /// Lets a task run on its own: a failure is logged instead of being lost, a cancellation is
        /// ignored. Returns the task that ends once the result has been looked at.
        /// </summary>
        public static Task FireAndForgetTask(this Task task,
            [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            if (task == null)
            {
                return Task.CompletedTask;
            }
            return task.ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    var e = t.Exception?.InnerExceptions.Count == 1 ? t.Exception.InnerException : t.Exception;
                    if (!(e is OperationCanceledException))
                    {
                        Log.Error("Fire and forget task failed", "MoreAsync", e, file: file, member: member, line: line);
                    }
                }
            }, TaskContinuationOptions.ExecuteSynchronously);
        }

        /// <summary>
        /// Waits for the task or for the token, whichever comes first. When the token wins, an
        /// OperationCanceledException is thrown and the task goes on by itself; with
        /// linkWithTaskTimeout the task stays linked to the wait, so its later failure is looked at
        /// (and logged) instead of going unobserved.
        /// </summary>
        public static async Task<T> WithCancellation<T>(this Task<T> task, bool linkWithTaskTimeout, CancellationToken ct)
        {
            await ((Task)task).WithCancellation(linkWithTaskTimeout, ct);
            return await task;
        }

        public static async Task WithCancellation(this Task task, bool linkWithTaskTimeout, CancellationToken ct)
        {
            if (task.IsCompleted || !ct.CanBeCanceled)
            {
                await task;
                return;
            }
            var cancelled = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            using (ct.Register(() => cancelled.TrySetResult(true)))
            {
                if (await Task.WhenAny(task, cancelled.Task) != task)
                {
                    if (linkWithTaskTimeout)
                    {
                        task.FireAndForgetTask();
                    }
                    throw new OperationCanceledException(ct);
                }
            }
            await task;
        }
    }
}
