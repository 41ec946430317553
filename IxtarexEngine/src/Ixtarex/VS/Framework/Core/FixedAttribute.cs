using System;

namespace Ixtarex.VS.Framework.Core
{
	/// <summary>
	/// Editor metadata: the member's value is kept between Min and Max, in steps of Step.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class FixedAttribute : Attribute
	{
		public FixedAttribute(float min, float max, float step)
		{
			Min = min;
			Max = max;
			Step = step;
		}

		public float Min { get; private set; }

		public float Max { get; private set; }

		public float Step { get; private set; }
	}
}
