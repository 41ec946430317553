using System;

namespace Ixtarex.Engine
{
	/// <summary>
	/// How World.EnumerateActiveComponents gives its components: Ordered, in the order of the
	/// world's tree.
	/// </summary>
	[Flags]
	public enum ComponentGroupOptions
	{
		None = 0,
		Ordered = 1
	}
}
