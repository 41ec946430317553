using System.Threading;
using Ixtarex.Engine;

namespace Ixtarex.Util.AsyncPatcher
{
	public static class SemaphoreSlimExtensions
	{
		/// <summary>
		/// Waits for the semaphore while doing the work that the holder may be waiting for: the
		/// calling thread's queued context items and the native engine's tasks, as the options
		/// say. Without such work pending, the wait is a plain Wait.
		/// </summary>
		public static void WaitAndWork(this SemaphoreSlim semaphore, WaitAndWorkOptions options = WaitAndWorkOptions.Default)
		{
			GameApplication application = GameApplication.Instance;
			while (!semaphore.Wait(1))
			{
				if (application == null)
					continue;

				if ((options & WaitAndWorkOptions.ExecuteContexts) != 0)
				{
					if (application.Context.IsOnExecutingThread)
						application.Context.ExecuteItems();
					if (application.RenderContext.IsOnExecutingThread)
						application.RenderContext.ExecuteItems();
				}

				if ((options & WaitAndWorkOptions.ExecuteNativeTasks) != 0 && application.CanConsumeNativeTasks())
				{
					application.ConsumeNativeTasks();
				}
			}
		}
	}
}
