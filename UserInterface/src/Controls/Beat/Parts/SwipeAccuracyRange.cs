/*
 * Supplies a four-point kite outline, long tip toward positive X, for the drawn accuracy rings.
 */
using Ixtarex.Engine;

namespace UserInterface.Controls.Beat.Parts
{
	public class SwipeAccuracyRange : AccuracyRangeDrawingSprite
	{
		public SwipeAccuracyRange()
		{
			points = new[]
			{
				new Vector2(-0.337f, -0.665f),
				new Vector2(0.965f, 0),
				new Vector2(-0.337f, 0.665f),
				new Vector2(-1, 0)
			};
		}
	}
}
