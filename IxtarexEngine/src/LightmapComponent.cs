namespace Ixtarex.Engine
{
	/// <summary>
	/// The baked lightmaps of the level. In low-end mode only their base layer is used.
	/// </summary>
	[Component("Graphics/Lightmap/Lightmap", false)]
	[KeepInHeadlessMode(false)]
	public class LightmapComponent : Component
	{
		public static bool LowEndMode { get; set; }
	}
}
