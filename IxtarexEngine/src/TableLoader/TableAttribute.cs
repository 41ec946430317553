using System;

namespace Ixtarex.Engine.TableLoader
{
	/// <summary>
	/// Ties a row property to a table column: Name is the column (the property's name without
	/// one), IsLocalizedName marks a column of localization ids, Type the column's entry type in
	/// the table editor.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class TableAttribute : Attribute
	{
		public string Name { get; set; }

		public bool IsLocalizedName { get; set; }

		public TableInfo.EntryType Type { get; set; }
	}
}
