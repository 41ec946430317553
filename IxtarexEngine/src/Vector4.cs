namespace Ixtarex.Engine
{
	/// <summary>
	/// This holds four components only and has no arithmetic or equality operators of its own.
	/// </summary>
	public struct Vector4
	{
		public float X;

		public float Y;

		public float Z;

		public float W;

		public Vector4(float x, float y, float z, float w)
		{
			X = x;
			Y = y;
			Z = z;
			W = w;
		}

		public override string ToString()
		{
			return $"({X}, {Y}, {Z}, {W})";
		}
	}
}
