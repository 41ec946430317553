namespace Ixtarex.Engine
{
	/// <summary>
	/// How a kernel parameter's texture is sampled (see IKernelParameter).
	/// </summary>
	public struct PS3Sampler
	{
		public TextureFilter Filter;
	}
}
