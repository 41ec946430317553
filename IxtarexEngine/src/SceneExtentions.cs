using Ixtarex.OnlinePlatform;

namespace Ixtarex.Engine
{
	/// <summary>
	/// What a world is for in a networked game, and its synchronization.
	/// </summary>
	public static class SceneExtentions
	{
		public static bool IsServer(this World world)
		{
			return world?.IsServer == true;
		}

		public static SynchronizationComponent GetSynchronization(this World world)
		{
			return world?.GetGlobalComponent<SynchronizationComponent>();
		}

		public static LocalStorageComponent GetLocalStorage(this World world)
		{
			return world?.GetGlobalComponent<LocalStorageComponent>();
		}

		public static MatchmakingComponent GetMatchmaking(this World world)
		{
			return world?.GetGlobalComponent<MatchmakingComponent>();
		}
	}

	public static class ClientModeExtension
	{
		public static ClientComponent GetClient(this World world)
		{
			return world?.GetGlobalComponent<ClientComponent>();
		}

		/// <summary>
		/// The client's online session; null while it has none.
		/// </summary>
		public static Ixtarex.OnlinePlatform.Session Session(this ClientComponent client)
		{
			return client?.Authentication?.Session;
		}

		/// <summary>
		/// The modes that need the online platform (a session) to find their server.
		/// </summary>
		public static bool IsOnlineMode(ClientComponent.ClientMode mode)
		{
			switch (mode)
			{
			case ClientComponent.ClientMode.QuickLaunch:
			case ClientComponent.ClientMode.Automatch:
			case ClientComponent.ClientMode.CreateRoom:
			case ClientComponent.ClientMode.JoinRoom:
			case ClientComponent.ClientMode.Reconnect:
				return true;
			default:
				return false;
			}
		}
	}

	public static class ServerExtensions
	{
		public static ServerComponent GetServer(this World world)
		{
			return world?.GetGlobalComponent<ServerComponent>();
		}
	}
}
