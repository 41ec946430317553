using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.OnlinePlatform;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A room whose game server runs in this process: a headless server world, added to the
	/// application, that plays the same level and listens on a loopback port.
	/// </summary>
	public class EmbeddedRoom : Room
	{
		public EmbeddedRoom(ClientLink link) : base("127.0.0.1", 0, "Embedded", "embedded", link.Settings.RoomUser)
		{
			Link = link;
		}

		public ClientLink Link { get; private set; }

		public World ServerWorld { get; private set; }

		public override bool IsValid => ServerWorld != null && Port > 0;

		/// <summary>
		/// Creates the server world, loads the level in it and takes the port its server listens
		/// on.
		/// </summary>
		public Task StartServerScene(string levelPath, CancellationToken ct)
		{
			ServerWorld = new World(true, createSystems: true, true, "SceneComponents.tx", hasAlias: false);
			GameApplication.Instance.Worlds.Add(ServerWorld);
			ServerWorld.LoadLevel(string.IsNullOrEmpty(levelPath) ? new LevelArguments() : LevelArguments.FromFile(levelPath), ct);
			ServerComponent server = ServerWorld.GetServer();
			if (server == null)
			{
				throw new ConnectionException("The embedded server world has no server component.");
			}
			server.StartListening();
			Port = server.ListeningPort;
			GameStarted = true;
			return Task.CompletedTask;
		}
	}
}
