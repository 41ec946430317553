namespace Ixtarex.Engine
{
	/// <summary>
	/// The world's social side (the user's connections, through the online session's social
	/// services); a game puts its own (GameSocialManager) in its scene components.
	/// </summary>
	public class SocialManager : Component
	{
	}
}
