namespace Ixtarex.Engine
{
	/// <summary>
	/// Runs the application as a game server when started with -Server: its worlds are made as
	/// server worlds and no level is loaded by the start-up (the server loads what its clients
	/// play).
	/// </summary>
	public class ServerManager : ISystem
	{
		public bool IsServer { get; private set; }

		public void OnCreate()
		{
			IsServer = GameApplication.Instance.Args.Server;
			if (IsServer)
			{
				Log.Info("Running as a game server.");
			}
		}

		public void OnUpdate(double dt)
		{
		}

		public void OnDestroy()
		{
		}
	}
}
