namespace Ixtarex.Engine
{
	/// <summary>
	/// A component that sets the exposure of the shaders itself; without one the post-process
	/// chain sets a neutral exposure.
	/// </summary>
	public interface IExposureHandler
	{
	}
}
