using System;

namespace Ixtarex.Engine
{
	/// <summary>
	/// The last post-process of a chain when no component handles gamma (IGammaHandler): draws
	/// the linear scene onto the target in sRGB gamma.
	/// </summary>
	public class GammaPostProcess : IPostProcess, IDisposable
	{
		private Material material = Material.FromFile("PostProcess/Gamma.bdae", "LinearToSrgb");

		public bool PostProcessEnabled => true;

		public int PostProcessPassCount => 1;

		public string RenderLayer => null;

		public void PostProcess(RenderTarget source, RenderTarget target, RenderInfo renderInfo, int pass)
		{
			target.BlitTexture(source.ColorTexture, material, BlitTextureOptions.None);
		}

		public void Dispose()
		{
			material?.Dispose();
			material = null;
		}
	}
}
