namespace Ixtarex.Engine
{
	/// <summary>
	/// The image based lighting of the world. In low-end mode its probes are sampled without
	/// their specular part.
	/// </summary>
	[Component("Graphics/Lighting/IBL Manager", false)]
	[KeepInHeadlessMode(false)]
	public class IBLManagerComponent : Component
	{
		public static bool LowEndMode { get; set; }
	}
}
