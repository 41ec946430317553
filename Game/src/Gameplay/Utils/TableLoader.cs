namespace Game.Gameplay.Utils
{
	/// <summary>
	/// The engine's table rows and tables (Ixtarex.Engine.TableLoader) under the name that the
	/// gameplay code gives them.
	/// </summary>
	public static class TableLoader
	{
		public abstract class GenericElement<K> : Ixtarex.Engine.TableLoader.GenericElement<K>
		{
		}

		public class GenericTable<K, E> : Ixtarex.Engine.TableLoader.GenericTable<K, E> where E : Ixtarex.Engine.TableLoader.GenericElement<K>, new()
		{
		}
	}
}
