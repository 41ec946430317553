using System;

namespace Ixtarex.Engine.Graphics
{
	/// <summary>
	/// Which kinds of unused renderer (Glitch) resources RemoveUnusedGlitchResources frees.
	/// </summary>
	[Flags]
	public enum GlitchRemoveUnusedFilter : uint
	{
		None = 0,
		Textures = 1,
		Meshes = 2,
		Materials = 4,
		Shaders = 8,
		All = Textures | Meshes | Materials | Shaders
	}
}
