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

	/// <summary>
	/// The main part of a user's profile: the name other players see.
	/// </summary>
	[Component("Game/Network/Main Profile", false)]
	public class MainProfileComponent : Component
	{
		public string Alias { get; set; } = "";
	}

	public static class ProfileManagerExtensions
	{
		public static ProfileManagerComponent GetProfileManager(this World world)
		{
			return world?.GetGlobalComponent<ProfileManagerComponent>();
		}
	}
}
