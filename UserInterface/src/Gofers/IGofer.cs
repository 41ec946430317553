using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.Gofers
{
	/// <summary>
	/// A helper object held by a node of the display tree (an IGofersNode) and found from below
	/// through GetGofer.
	/// </summary>
	public interface IGofer
	{
		string ID { get; }

		DisplayObjectContainer Node { get; set; }
	}
}
