namespace Ixtarex.Engine
{
	/// <summary>
	/// Marks its game object for the system that looks for the tag; with Ignore, the marked
	/// object is left out by that system instead.
	/// </summary>
	public abstract class TagComponent : Component
	{
		public bool Ignore { get; set; }
	}
}
