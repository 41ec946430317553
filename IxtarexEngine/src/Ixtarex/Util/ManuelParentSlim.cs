using System;
using System.Threading;

namespace Ixtarex.Util
{
	/// <summary>
	/// A signal that stays set until reset: Wait returns at once while it is set and blocks
	/// while it is reset.
	/// </summary>
	public class ManuelParentSlim : IDisposable
	{
		private readonly ManualResetEventSlim signal = new ManualResetEventSlim(false);

		public void Set()
		{
			signal.Set();
		}

		public void Reset()
		{
			signal.Reset();
		}

		public void Wait()
		{
			signal.Wait();
		}

		public void Dispose()
		{
			signal.Dispose();
		}
	}
}
