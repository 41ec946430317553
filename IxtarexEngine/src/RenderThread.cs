using System;
using System.Threading;

namespace Ixtarex.Engine
{
	/// <summary>
	/// The thread that draws when the render thread is on: it takes the graphics context and then
	/// runs the items queued on the render context, as they come. Dispose ends the thread after the
	/// items queued so far, and gives the graphics context back.
	/// </summary>
	internal class RenderThread : IDisposable
	{
		private readonly GameSynchronizationContext context;

		private readonly Thread thread;

		private readonly AutoResetEvent wake = new AutoResetEvent(false);

		private volatile bool stopping;

		public RenderThread(GameSynchronizationContext context)
		{
			this.context = context;
			context.ItemQueued += OnItemQueued;
			thread = new Thread(Run)
			{
				Name = "Render thread",
				IsBackground = true
			};
			context.SetOwnerThread(thread);
			thread.Start();
		}

		private void OnItemQueued()
		{
			wake.Set();
		}

		private void Run()
		{
			GameApplication.Instance.GrabGraphicsContext();
			while (!stopping)
			{
				context.ExecuteItems();
				wake.WaitOne(10);
			}
			context.ExecuteItems();
			GameApplication.Instance.ReleaseGraphicsContext();
		}

		public void Dispose()
		{
			stopping = true;
			wake.Set();
			thread.Join();
			context.ItemQueued -= OnItemQueued;
			wake.Dispose();
		}
	}
}
