using System;
using System.Collections.Generic;

namespace Ixtarex.Engine.Database
{
	/// <summary>
	/// One sheet of a workbook: the field names of its first row and the cells of the rows below
	/// (numbers as double, booleans as bool, text as string, null where empty).
	/// </summary>
	public class Table
	{
		public string Name { get; private set; }

		public string[] Fields { get; internal set; } = new string[0];

		public List<object[]> Rows { get; private set; } = new List<object[]>();

		public Table(string name)
		{
			Name = name;
		}

		/// <summary>
		/// The column of a field, -1 when the sheet has none of that name.
		/// </summary>
		public int GetFieldIndex(string fieldName)
		{
			return Array.IndexOf(Fields, fieldName);
		}
	}
}
