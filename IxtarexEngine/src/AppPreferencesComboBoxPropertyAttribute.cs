using System;

namespace Ixtarex.Engine
{
	/// <summary>
	/// An application preference shown as a combo box: its key, its label, its default value and
	/// the choices, given as labels and the values they stand for, in the same order.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class AppPreferencesComboBoxPropertyAttribute : Attribute
	{
		public string Key { get; private set; }

		public string Label { get; private set; }

		public object DefaultValue { get; private set; }

		public string[] Labels { get; private set; }

		public object[] Values { get; private set; }

		public AppPreferencesComboBoxPropertyAttribute(string key, string label, object defaultValue, string[] labels, object[] values)
		{
			Key = key;
			Label = label;
			DefaultValue = defaultValue;
			Labels = labels;
			Values = values;
		}
	}
}
