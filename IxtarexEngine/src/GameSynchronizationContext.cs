using System;
using System.Collections.Generic;
using System.Threading;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A synchronization context whose work is run by one thread, the one that calls
	/// ExecuteItems (the update thread for GameApplication.Context, the render thread for
	/// RenderContext). Post queues; Send from the owning thread runs at once, from any other thread
	/// it queues and waits.
	/// </summary>
	public class GameSynchronizationContext : SynchronizationContext, IDisposable
	{
		private class Item
		{
			public SendOrPostCallback Callback;
			public object State;
			public ManualResetEventSlim Done;
			public Exception Exception;
		}

		private readonly object sync = new object();

		private Queue<Item> items = new Queue<Item>();

		private bool disposed;

		/// <summary>
		/// The thread that last ran ExecuteItems; before that, the thread that created the context.
		/// </summary>
		public Thread OwnerThread { get; private set; } = Thread.CurrentThread;

		/// <summary>
		/// Whether the calling thread is the one that runs the items.
		/// </summary>
		public bool IsOnExecutingThread => Thread.CurrentThread == OwnerThread;

		public override SynchronizationContext CreateCopy()
		{
			return this;
		}

		public override void Post(SendOrPostCallback d, object state)
		{
			Enqueue(new Item { Callback = d, State = state });
		}

		public override void Send(SendOrPostCallback d, object state)
		{
			if (Thread.CurrentThread == OwnerThread || disposed)
			{
				d(state);
				return;
			}
			Item item = new Item { Callback = d, State = state, Done = new ManualResetEventSlim() };
			Enqueue(item);
			item.Done.Wait();
			item.Done.Dispose();
			if (item.Exception != null)
			{
				throw new AggregateException(item.Exception);
			}
		}

		public void Run(Action action, SynchronizationContextRunOption option = SynchronizationContextRunOption.Default)
		{
			if (option == SynchronizationContextRunOption.Post)
			{
				Post(delegate { action(); }, null);
			}
			else
			{
				Send(delegate { action(); }, null);
			}
		}

		/// <summary>
		/// Raised after an item is queued, on the queueing thread.
		/// </summary>
		internal event Action ItemQueued;

		private void Enqueue(Item item)
		{
			lock (sync)
			{
				items.Enqueue(item);
			}
			ItemQueued?.Invoke();
		}

		/// <summary>
		/// Names the thread that will run the items, before it first runs them.
		/// </summary>
		internal void SetOwnerThread(Thread thread)
		{
			OwnerThread = thread;
		}

		/// <summary>
		/// Runs the queued items, including those queued by the items themselves, on this thread.
		/// An exception from a posted item is thrown on; one from a sent item goes back to the
		/// sender.
		/// </summary>
		public void ExecuteItems()
		{
			OwnerThread = Thread.CurrentThread;
			SynchronizationContext previous = Current;
			SetSynchronizationContext(this);
			try
			{
				while (true)
				{
					Item item;
					lock (sync)
					{
						if (items.Count == 0)
						{
							break;
						}
						item = items.Dequeue();
					}
					if (item.Done == null)
					{
						item.Callback(item.State);
						continue;
					}
					try
					{
						item.Callback(item.State);
					}
					catch (Exception ex)
					{
						item.Exception = ex;
					}
					finally
					{
						item.Done.Set();
					}
				}
			}
			finally
			{
				SetSynchronizationContext(previous);
			}
		}

		/// <summary>
		/// Makes this the current context until the returned scope is disposed.
		/// </summary>
		public IDisposable Scope()
		{
			return new ContextScope(this);
		}

		private class ContextScope : IDisposable
		{
			private readonly SynchronizationContext previous = Current;

			public ContextScope(SynchronizationContext context)
			{
				SetSynchronizationContext(context);
			}

			public void Dispose()
			{
				SetSynchronizationContext(previous);
			}
		}

		/// <summary>
		/// Releases the senders still waiting; what is queued then is dropped.
		/// </summary>
		public void Dispose()
		{
			if (disposed)
			{
				return;
			}
			disposed = true;
			lock (sync)
			{
				foreach (Item item in items)
				{
					item.Done?.Set();
				}
				items.Clear();
			}
		}
	}
}
