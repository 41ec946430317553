namespace Ixtarex.Engine
{
	/// <summary>
	/// A 4x4 float matrix as the native side keeps it.
	/// </summary>
	public unsafe struct Matrix4
	{
		public fixed float M[16];
	}
}
