using System;

namespace Ixtarex.Util
{
	/// <summary>
	/// Marks a component method that the editor and the debug menu offer as an action, under
	/// Name (the method's name without one).
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, Inherited = true)]
	public class VerbAttribute : Attribute
	{
		public VerbAttribute(string name = null)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}
}
