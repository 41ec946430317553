using System;

namespace Ixtarex.Engine.UI.Diagnostics
{
	/// <summary>
	/// Marks a static method that the debug menu offers as an entry, grouped under Section.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, Inherited = true)]
	public class DebugAttribute : Attribute
	{
		public DebugAttribute(string section)
		{
			Section = section;
		}

		public string Section { get; private set; }
	}
}
