namespace Ixtarex.Engine
{
	/// <summary>
	/// Copies the source onto the target unchanged (a chain that must end on its target with no
	/// other post-process).
	/// </summary>
	public class PassThroughPostProcess : IPostProcess
	{
		public bool PostProcessEnabled => true;

		public int PostProcessPassCount => 1;

		public string RenderLayer => null;

		public void PostProcess(RenderTarget source, RenderTarget target, RenderInfo renderInfo, int pass)
		{
			target.BlitTexture(source.ColorTexture, null, BlitTextureOptions.None);
		}
	}
}
