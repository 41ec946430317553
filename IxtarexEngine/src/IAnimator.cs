namespace Ixtarex.Engine
{
	/// <summary>
	/// A component that plays an animation on its game object, at a time scale, looping or not.
	/// </summary>
	public interface IAnimator
	{
		float TimeScale { get; set; }

		bool Loop { get; set; }
	}
}
