namespace Ixtarex.Engine
{
	/// <summary>
	/// The visibility manager of a level (potentially visible sets): a global component, found
	/// with World.GetVisibilityManager.
	/// </summary>
	[Component("Graphics/Visibility/Pvs Manager", false)]
	[KeepInHeadlessMode(false)]
	public class PvsManager : Component
	{
	}
}
