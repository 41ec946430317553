namespace Ixtarex.Engine
{
	/// <summary>
	/// The blur of the bloom: a dual linear filter of 5 or 7 taps, or the smallest that keeps the
	/// loss of the gaussian under 6% (Auto).
	/// </summary>
	public enum BloomSampling
	{
		DualLinear5,
		DualLinear7,
		DualLinearAuto
	}

	/// <summary>
	/// Multisampling of a render target.
	/// </summary>
	public enum AntialiasingSetting
	{
		None = 0,
		MSAA2x = 2,
		MSAA4x = 4
	}

	/// <summary>
	/// How RenderTarget.BlitTexture draws: None replaces the target's pixels, Blend blends over
	/// them with the material's blending.
	/// </summary>
	public enum BlitTextureOptions
	{
		None = 0,
		Blend = 1
	}
}
