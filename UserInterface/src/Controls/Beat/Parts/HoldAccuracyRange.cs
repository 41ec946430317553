/*
 * Supplies a square outline with corners at plus and minus one for the drawn accuracy rings.
 */
using Ixtarex.Engine;

namespace UserInterface.Controls.Beat.Parts
{
	public class HoldAccuracyRange : AccuracyRangeDrawingSprite
	{
		public HoldAccuracyRange()
		{
			points = new[]
			{
				new Vector2(1, -1),
				new Vector2(1, 1),
				new Vector2(-1, 1),
				new Vector2(-1, -1)
			};
		}
	}
}
