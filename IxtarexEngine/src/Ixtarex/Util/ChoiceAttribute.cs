using System;

namespace Ixtarex.Util
{
	/// <summary>
	/// Marks a property whose values the editor offers from another member of the same object,
	/// named by SourceName, that lists the choices.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class ChoiceAttribute : Attribute
	{
		public string SourceName { get; private set; }

		public ChoiceAttribute(string sourceName)
		{
			SourceName = sourceName;
		}
	}
}
