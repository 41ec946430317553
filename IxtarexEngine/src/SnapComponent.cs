namespace Ixtarex.Engine
{
	/// <summary>
	/// Marks a node of a model as a point that other objects snap to in the editor (nodes named
	/// with a "snap" token, see ColladaTemplateReader).
	/// </summary>
	[Component("Editor/Snap", false)]
	public class SnapComponent : Component
	{
		public SnapPointType Type { get; set; }
	}
}
