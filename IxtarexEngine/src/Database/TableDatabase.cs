using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ExcelDataReader;

namespace Ixtarex.Engine.Database
{
	/// <summary>
	/// The sheets of an .xlsx workbook by name, each read whole as a Table.
	/// </summary>
	public class TableDatabase
	{
		public Dictionary<string, Table> Tables { get; private set; } = new Dictionary<string, Table>();

		static TableDatabase()
		{
			// The reader asks for the Windows code pages even for .xlsx files.
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
		}

		public static TableDatabase FromStream(Stream stream)
		{
			TableDatabase database = new TableDatabase();
			using (IExcelDataReader reader = ExcelReaderFactory.CreateOpenXmlReader(stream))
			{
				do
				{
					Table table = new Table(reader.Name);
					bool header = true;
					while (reader.Read())
					{
						object[] row = new object[reader.FieldCount];
						for (int i = 0; i < row.Length; i++)
						{
							row[i] = reader.GetValue(i);
						}
						if (header)
						{
							table.Fields = row.Select(x => x?.ToString()).ToArray();
							header = false;
						}
						else if (row.Any(x => x != null))
						{
							table.Rows.Add(row);
						}
					}
					database.Tables[table.Name] = table;
				}
				while (reader.NextResult());
			}
			return database;
		}
	}
}
