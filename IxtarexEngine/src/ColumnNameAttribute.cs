using System;

namespace Ixtarex.Engine
{
	/// <summary>
	/// The table column that a row property is read from, when it is not named as the property.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class ColumnNameAttribute : Attribute
	{
		public string Name { get; private set; }

		public ColumnNameAttribute(string name)
		{
			Name = name;
		}
	}
}
