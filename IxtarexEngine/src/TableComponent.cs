using System;
using System.Collections.Generic;
using Ixtarex.Engine.Database;
using Ixtarex.Engine.TableLoader;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A component that reads its data from the sheets of a workbook (.xlsx) of the data path.
	/// The workbook is read when first asked for; each table once per name.
	/// </summary>
	public class TableComponent : Component
	{
		private string databasePath;

		private TableDatabase database;

		private readonly Dictionary<string, GenericTable> tables = new Dictionary<string, GenericTable>();

		/// <summary>
		/// The workbook, relative to the data path.
		/// </summary>
		public string DatabasePath
		{
			get { return databasePath; }
			set
			{
				if (databasePath != value)
				{
					databasePath = value;
					database = null;
					tables.Clear();
				}
			}
		}

		/// <summary>
		/// The workbook's sheets; null when DatabasePath names no file.
		/// </summary>
		public TableDatabase Database
		{
			get
			{
				if (database == null && GlfStream.Exists(DatabasePath))
				{
					using (var stream = GlfStream.OpenRead(DatabasePath))
					{
						database = TableDatabase.FromStream(stream);
					}
				}
				return database;
			}
		}

		/// <summary>
		/// The table read from the sheet of that name. A sheet that the workbook lacks (or a
		/// missing workbook) throws KeyNotFoundException naming both.
		/// </summary>
		public T GetTable<T>(string name) where T : GenericTable, new()
		{
			GenericTable table;
			if (!tables.TryGetValue(name, out table) || !(table is T))
			{
				Table sheet = null;
				if (Database == null || !Database.Tables.TryGetValue(name, out sheet))
				{
					throw new KeyNotFoundException($"Table '{name}' not found in database '{DatabasePath}'.");
				}
				table = new T();
				table.Load(sheet);
				tables[name] = table;
			}
			return (T)table;
		}
	}
}
