namespace Ixtarex.Engine.Math
{
	/// <summary>
	/// A 4x4 float matrix as the native side keeps it (the camera's matrices).
	/// </summary>
	public unsafe struct Matrix4
	{
		public fixed float M[16];
	}
}
