namespace Ixtarex.Engine
{
	/// <summary>
	/// Depth buffer formats of render targets: none, 24-bit depth, 24-bit depth with 8-bit stencil.
	/// </summary>
	public enum DepthFormat
	{
		None = 0,
		D24,
		D24S8
	}
}
