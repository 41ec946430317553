// Stand-in for the sound engine (Ixtarex.VSSFramework.Utils): the progress clock of one playing container,
// read from real time since the container started.

using System.Diagnostics;

namespace Ixtarex.VSSFramework.Utils
{
	public class ProgressClock
	{
		private readonly Stopwatch stopwatch = Stopwatch.StartNew();

		public float Seconds => (float)stopwatch.Elapsed.TotalSeconds;
	}
}
