namespace Ixtarex.Engine.TableLoader
{
	/// <summary>
	/// One row of a table keyed by K. Each row type declares its own "Id" property of type K (the
	/// key); its other properties are filled from the columns of the same name (see
	/// ColumnNameAttribute and TableAttribute.Name).
	/// </summary>
	public abstract class GenericElement<K>
	{
	}
}
