namespace Ixtarex.Engine
{
	/// <summary>
	/// An object with a bounding box in the world.
	/// </summary>
	public interface IBounded
	{
		AxisBox3 WorldBoundingBox { get; }
	}
}
