namespace Ixtarex.Engine
{
	/// <summary>
	/// Added by an animation while it runs: the animation of its game object need not be
	/// evaluated while the object is out of the main camera's view (Culled).
	/// </summary>
	[Component("Animation/Animation Culler", false)]
	[KeepInHeadlessMode(false)]
	public class AnimationCullerComponent : Component
	{
		/// <summary>
		/// Whether animations add cullers at all.
		/// </summary>
		public static bool AnimationCullerEnabled { get; set; } = true;

		[Templates.TemplateIgnore(true)]
		public bool Culled => World.MainCamera != null && !World.MainCamera.IsInFrustum(GameObject.WorldPosition);
	}
}
