using System;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Tells whether a component is kept when a world is headless (a server or a tool without
	/// display). Components without the attribute are kept.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = true)]
	public class KeepInHeadlessModeAttribute : Attribute
	{
		public bool Keep { get; private set; }

		public KeepInHeadlessModeAttribute(bool keep)
		{
			Keep = keep;
		}

		public static bool IsKept(Type type)
		{
			KeepInHeadlessModeAttribute attribute = (KeepInHeadlessModeAttribute)GetCustomAttribute(type, typeof(KeepInHeadlessModeAttribute), true);
			return attribute == null || attribute.Keep;
		}
	}
}
