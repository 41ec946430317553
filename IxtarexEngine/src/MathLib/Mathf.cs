/*
 * Clamp limits a value to min..max: 5 in 0..3 gives 3.
 */
namespace Ixtarex.Engine.MathLib
{
	public static class Mathf
	{
		public static float Clamp(float value, float min, float max)
		{
			return value < min ? min : (value > max ? max : value);
		}
	}
}
