using System;

namespace Ixtarex.Util
{
	/// <summary>
	/// Marks a number that the editor edits with a slider between the values of the two members
	/// of the same object named by MinName and MaxName.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class RangeAttribute : Attribute
	{
		public string MinName { get; private set; }

		public string MaxName { get; private set; }

		public RangeAttribute(string minName, string maxName)
		{
			MinName = minName;
			MaxName = maxName;
		}
	}
}
