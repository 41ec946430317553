using System;

namespace Ixtarex.Util
{
	public static class Numerics
	{
		/// <summary>
		/// The integral of f from a to b by Simpson's rule over intervals steps (rounded up to an
		/// even count, at least 2).
		/// </summary>
		public static float SimpsonRule(Func<float, float> f, float a, float b, int intervals)
		{
			int n = System.Math.Max(2, intervals + (intervals & 1));
			float h = (b - a) / n;
			float sum = f(a) + f(b);
			for (int i = 1; i < n; i++)
			{
				sum += f(a + i * h) * ((i & 1) == 1 ? 4 : 2);
			}
			return sum * h / 3;
		}

		/// <summary>
		/// The normal distribution of mean 0 and deviation sigma at x.
		/// </summary>
		public static float NormalGaussian(float x, float sigma)
		{
			return (float)(System.Math.Exp(-x * x / (2 * sigma * sigma)) / (sigma * System.Math.Sqrt(2 * System.Math.PI)));
		}
	}
}
