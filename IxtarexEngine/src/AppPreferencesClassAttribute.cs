using System;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Marks a settings component whose properties are application preferences, edited through the
	/// AppPreferences...Property attributes of its properties.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = true)]
	public class AppPreferencesClassAttribute : Attribute
	{
		public bool Enabled { get; private set; }

		public AppPreferencesClassAttribute(bool enabled)
		{
			Enabled = enabled;
		}
	}
}
