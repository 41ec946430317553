namespace Ixtarex.Engine
{
	/// <summary>
	/// Marks the meshes of its game object as casting shadows into the shadow map.
	/// </summary>
	[Component("Graphics/Shadows/Tag Shadow Caster")]
	[KeepInHeadlessMode(false)]
	public class TagShadowCaster : TagComponent
	{
	}
}
