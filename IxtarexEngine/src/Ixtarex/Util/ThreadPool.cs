using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Ixtarex.Util
{
	/// <summary>
	/// A fixed set of background threads that run queued work in order of queueing. Each thread
	/// runs the initializer once before its first item. Dispose lets the queued items finish and
	/// ends the threads.
	/// </summary>
	public class ThreadPool : IDisposable
	{
		private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

		private readonly Thread[] threads;

		public ThreadPool(int threadCount, Action initializer)
		{
			threads = new Thread[System.Math.Max(1, threadCount)];
			for (int i = 0; i < threads.Length; i++)
			{
				threads[i] = new Thread(delegate()
				{
					initializer?.Invoke();
					foreach (Action action in queue.GetConsumingEnumerable())
					{
						try
						{
							action();
						}
						catch (Exception ex)
						{
							Log.Error("An exception has occured in a pool thread.", null, null, ex);
						}
					}
				});
				threads[i].IsBackground = true;
				threads[i].Name = $"Pool thread {i}";
				threads[i].Start();
			}
		}

		public void Queue(Action action)
		{
			queue.Add(action);
		}

		public void Dispose()
		{
			if (queue.IsAddingCompleted)
			{
				return;
			}
			queue.CompleteAdding();
			foreach (Thread thread in threads)
			{
				thread.Join();
			}
			queue.Dispose();
		}
	}
}
