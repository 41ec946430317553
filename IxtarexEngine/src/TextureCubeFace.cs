namespace Ixtarex.Engine
{
	/// <summary>
	/// Available CubeFaces for a TextureCube
	/// </summary>
	public enum TextureCubeFace
	{
		/// <summary>
		/// The face order matches the usual cube-map order, so PositiveX = 0 can be used as a face
		/// index.
		/// </summary>
		PositiveX = 0,
		NegativeX,
		PositiveY,
		NegativeY,
		PositiveZ,
		NegativeZ
	}
}
