namespace Ixtarex.Engine
{
	/// <summary>
	/// Pixel formats of textures and render targets.
	/// </summary>
	public enum PixelFormat
	{
		Unknown = 0,
		RGBA8,
		R8G8B8A8_UNorm,
		R8G8B8A8_UNorm_SRgb,
		RGBA16F
	}
}
