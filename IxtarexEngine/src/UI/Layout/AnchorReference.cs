namespace Ixtarex.Engine.UI.Layout
{
	/// <summary>
	/// The rectangle that a control or sprite is anchored in: its own AnchorBounds (the parent's
	/// bounds while they are not set), the parent's bounds, or the bounds of the container control
	/// that holds the parent.
	/// </summary>
	public enum AnchorReference
	{
		OwnBounds,
		Parent,
		ParentContainer,
	}
}
