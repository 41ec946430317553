using System;

namespace Ixtarex.Engine.UI.Data.List
{
	/// <summary>
	/// Tells which index of an IDataListSource was added or removed.
	/// </summary>
	public class ListDataEventArgs : EventArgs
	{
		public ListDataEventArgs(int index)
		{
			Index = index;
		}

		public int Index { get; private set; }
	}
}
