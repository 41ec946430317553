namespace Ixtarex.Engine
{
	/// <summary>
	/// Which faces of a material's triangles are not drawn.
	/// </summary>
	public enum CullMode
	{
		CullNothing = 0,
		CullBack,
		CullFront
	}

	/// <summary>
	/// How a material uses the stencil buffer: Default leaves it alone, Write marks the drawn
	/// pixels, Test draws only where they are marked.
	/// </summary>
	public enum StencilMode
	{
		Default = 0,
		Write,
		Test
	}

	/// <summary>
	/// How a material's pixels are blended with what is drawn behind them.
	/// </summary>
	public enum BlendMode
	{
		Opaque = 0,
		Alpha,
		Additive,
		Multiply
	}

	/// <summary>
	/// The render states of a BasicMaterial: opaque, or alpha-blended without depth writes.
	/// </summary>
	public enum MaterialStates
	{
		Opaque = 0,
		Alpha
	}
}
