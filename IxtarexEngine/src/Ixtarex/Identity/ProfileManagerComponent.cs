using Ixtarex.Engine;

namespace Ixtarex.Identity
{
	/// <summary>
	/// The users' game profiles: one game object per user, made from the profile template.
	/// </summary>
	[Component("Game/Network/Profile Manager", false)]
	public class ProfileManagerComponent : UserComponentManager
	{
	}
}
