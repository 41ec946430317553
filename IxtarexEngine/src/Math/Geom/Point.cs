namespace Ixtarex.Engine.Math.Geom
{
	/// <summary>
	/// A 2D point.
	/// </summary>
	public struct Point
	{
		public float X;

		public float Y;
	}
}
