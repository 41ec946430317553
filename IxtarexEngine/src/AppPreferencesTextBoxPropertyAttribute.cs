using System;

namespace Ixtarex.Engine
{
	/// <summary>
	/// An application preference shown as a text box: its key, its label and its default value.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class AppPreferencesTextBoxPropertyAttribute : Attribute
	{
		public string Key { get; private set; }

		public string Label { get; private set; }

		public string DefaultValue { get; private set; }

		public AppPreferencesTextBoxPropertyAttribute(string key, string label, string defaultValue)
		{
			Key = key;
			Label = label;
			DefaultValue = defaultValue;
		}
	}
}
