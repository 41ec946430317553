using Ixtarex.Engine.UI.Data.List;

namespace UserInterface.Controls.Lists
{
	/// <summary>
	/// The chests of the chests list: none yet.
	/// </summary>
	public class ChestDataList : DataListSource<ChestData>
	{
		public ChestDataList()
			: base()
		{
		}
	}
}
