// Stand-in for the sound engine (Ixtarex.VSS): the internal parameters that a playing container can expose.

using System;

namespace Ixtarex.VSS
{
	[Flags]
	public enum ContainerParameters : ulong
	{
		None = 0,
		/// <summary>
		/// Seconds played since the container started.
		/// </summary>
		Progress = 1
	}
}
