using System;

namespace Ixtarex.Engine
{
	/// <summary>
	/// An application preference shown as a check box: its key, its label and its default value.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class AppPreferencesCheckBoxPropertyAttribute : Attribute
	{
		public string Key { get; private set; }

		public string Label { get; private set; }

		public bool DefaultValue { get; private set; }

		public AppPreferencesCheckBoxPropertyAttribute(string key, string label, bool defaultValue)
		{
			Key = key;
			Label = label;
			DefaultValue = defaultValue;
		}
	}
}
