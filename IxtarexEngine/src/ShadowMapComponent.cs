namespace Ixtarex.Engine
{
	/// <summary>
	/// Renders the shadow map of the world while enabled; the shadow casters are the meshes
	/// tagged with TagShadowCaster.
	/// </summary>
	[Component("Graphics/Shadows/Shadow Map", false)]
	[KeepInHeadlessMode(false)]
	public class ShadowMapComponent : Component
	{
	}
}
