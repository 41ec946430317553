namespace Ixtarex.Engine
{
	/// <summary>
	/// A component that draws the Deferred render layer into a target of several color formats
	/// (its G-buffer), which its Compositor then lights onto the scene's target.
	/// </summary>
	public interface IDeferredRenderer
	{
		PixelFormat[] Formats { get; }

		IPostProcess Compositor { get; }
	}
}
