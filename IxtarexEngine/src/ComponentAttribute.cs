using System;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Marks a class as a component that templates and the editor can add, under a menu path such
	/// as "Game Definition/Levels". AllowMultiple tells whether a game object may hold more than
	/// one component of the type.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public class ComponentAttribute : Attribute
	{
		public string Path { get; private set; }

		public bool AllowMultiple { get; private set; }

		public ComponentAttribute(string path, bool allowMultiple = false)
		{
			Path = path;
			AllowMultiple = allowMultiple;
		}
	}
}
