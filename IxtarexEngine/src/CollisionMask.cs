using System;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A set of collision layers, one bit per CollisionLayer; DefaultQuery is every layer but the
	/// editor's.
	/// </summary>
	[Flags]
	public enum CollisionMask
	{
		None = 0,
		Default = 1 << CollisionLayer.Default,
		Editor = 1 << CollisionLayer.Editor,
		All = 0xFFFF,
		DefaultQuery = All & ~Editor
	}
}
