using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Ixtarex.Engine.TableLoader
{
	/// <summary>
	/// A table read from a workbook sheet (see TableComponent.GetTable).
	/// </summary>
	public abstract class GenericTable
	{
		internal abstract void Load(Ixtarex.Engine.Database.Table sheet);
	}

	/// <summary>
	/// The rows of a sheet by their Id, in the sheet's order. Each column fills the row property
	/// that it names; empty cells and columns that no property names are skipped. Cells are read
	/// as the property's type: numbers, "TRUE"/"FALSE" (or 1/0) for booleans, names for enums.
	/// </summary>
	public class GenericTable<K, E> : GenericTable, IEnumerable<E> where E : GenericElement<K>, new()
	{
		public Dictionary<K, E> Table { get; private set; } = new Dictionary<K, E>();

		public IEnumerable<K> Keys => Table.Keys;

		/// <summary>
		/// The row of that key, null without one.
		/// </summary>
		public E this[K key]
		{
			get
			{
				E element;
				Table.TryGetValue(key, out element);
				return element;
			}
		}

		public bool HasKey(K key)
		{
			return Table.ContainsKey(key);
		}

		internal override void Load(Ixtarex.Engine.Database.Table sheet)
		{
			var columns = new List<KeyValuePair<PropertyInfo, int>>();
			foreach (PropertyInfo property in typeof(E).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(x => x.CanWrite))
			{
				string name = property.GetCustomAttribute<ColumnNameAttribute>()?.Name ?? property.GetCustomAttribute<TableAttribute>()?.Name ?? property.Name;
				int index = sheet.GetFieldIndex(name);
				if (index >= 0)
				{
					columns.Add(new KeyValuePair<PropertyInfo, int>(property, index));
				}
			}
			PropertyInfo id = typeof(E).GetProperty("Id");
			foreach (object[] row in sheet.Rows)
			{
				E element = new E();
				foreach (var column in columns)
				{
					object cell = row[column.Value];
					if (cell != null)
					{
						column.Key.SetValue(element, ReadCell(cell, column.Key.PropertyType));
					}
				}
				Table[(K)id.GetValue(element)] = element;
			}
		}

		private static object ReadCell(object cell, Type type)
		{
			if (type == typeof(string))
			{
				return Convert.ToString(cell, CultureInfo.InvariantCulture);
			}
			if (type.IsEnum)
			{
				return Enum.Parse(type, Convert.ToString(cell, CultureInfo.InvariantCulture).Trim(), true);
			}
			if (type == typeof(bool) && cell is string text)
			{
				text = text.Trim();
				return text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
			}
			return Convert.ChangeType(cell, type, CultureInfo.InvariantCulture);
		}

		public IEnumerator<E> GetEnumerator()
		{
			return Table.Values.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
