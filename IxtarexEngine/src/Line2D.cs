namespace Ixtarex.Engine
{
	/// <summary>
	/// A line from the origin, given by its length and direction.
	/// </summary>
	public struct Line2D
	{
		public float Magnitude;

		/// <summary>
		/// In radians, from +X toward +Y.
		/// </summary>
		public float Angle;

		public Vector2 End => new Vector2((float)System.Math.Cos(Angle) * Magnitude, (float)System.Math.Sin(Angle) * Magnitude);
	}
}
