namespace Ixtarex.Engine.TableLoader
{
	/// <summary>
	/// What the table editor knows of a column.
	/// </summary>
	public class TableInfo
	{
		public enum EntryType
		{
			STRING,
			INTEGER,
			FLOAT,
			BOOL
		}
	}
}
