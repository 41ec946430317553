namespace Ixtarex.Engine.UI.Layout
{
	/// <summary>
	/// Where an object goes across its reference bounds. Stretch gives it the width of the
	/// bounds; BoundsStretch also scales it to them.
	/// </summary>
	public enum HorizontalAnchor
	{
		None,
		Left,
		Right,
		Center,
		Stretch,
		BoundsStretch
	}

	/// <summary>
	/// Where an object goes down its reference bounds; OUTSIDE_TOP puts it just above them.
	/// </summary>
	public enum VerticalAnchor
	{
		None,
		Top,
		Bottom,
		Center,
		Stretch,
		BoundsStretch,
		OUTSIDE_TOP
	}

	/// <summary>
	/// How a picture is fitted into its bounds: stretched to them, fitted whole (letterboxed),
	/// covering them, or extended beyond them keeping its ratio.
	/// </summary>
	public enum ScaleMode
	{
		None,
		StretchToFit,
		FitLetterBox,
		Cover,
		EXTEND
	}

	/// <summary>
	/// Insets on the four sides of a rectangle.
	/// </summary>
	public struct Borders
	{
		public float Top;
		public float Right;
		public float Bottom;
		public float Left;

		public Borders(float top, float right, float bottom, float left)
		{
			Top = top;
			Right = right;
			Bottom = bottom;
			Left = left;
		}
	}
}
