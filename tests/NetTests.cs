/*
 * Exercises the game's networking end to end against a local online backend fixture. The clients
 * are started in quick-launch, simple-server, offline, embedded and default modes, and the clan
 * and leaderboard services are called directly. StartGameServer runs the host program as a child
 * process and blocks until its log reports that it is listening, so a test can connect to a known
 * port; each test kills it in a finally block. Each test starts a GameApplication through
 * MainLoop.Start and tears it down before the backend fixture is disposed. NetProbeComponent gives
 * the last test a synchronized property and a remote method to check both directions of the link.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Engine;
using Ixtarex.Network;
using Ixtarex.OnlinePlatform;
using Game;
using Game.Network;
using Game.Player;
using Xunit;

namespace Tests
{
	/// <summary>
	/// A synchronized value and a remote request (tests/Data/Net/Probe.level).
	/// </summary>
	public class NetProbeComponent : Component
	{
		/// <summary>
		/// The last test sets this on the server world and waits for the client's copy to reach the
		/// same number.
		/// </summary>
		[SyncReliable]
		public int Value { get; set; }

		[Remote(RemoteAttribute.Permission.Client, RemoteAttribute.Permission.Server, true)]
		public async Task<string> Ask(string question, CancellationToken ct, RemoteSource source = null)
		{
			// The context decides whether this call is passed on or answered here, so the same
			// method body serves both sides.
			RemoteRequestContext request = RemoteRequest();
			if (request.ShouldInvoke)
			{
				// The remote side runs this same method, and its formatted text comes back as the
				// result.
				return (string)await request.InvokeAsync(question, ct);
			}
			// `IsServer` is compared with true, so false and null both give "the client"; on a
			// server whose Value is 42, asking "value" gives "value: 42 from the server".
			return $"{question}: {Value} from {(World.IsServer == true ? "the server" : "the client")}";
		}
	}

	[Collection("GameApplication")]
	public class NetTests
	{
		/// <summary>
		/// Joined with ';' ahead of GameData in the -DataPaths arguments, so the test levels and
		/// the game's own data are both available.
		/// </summary>
		private static string NetData => Path.Combine(EngineTests.RepoRoot, "tests", "Data", "Net");

		private static string GameData => Path.Combine(EngineTests.RepoRoot, "Game", "Data");

		/// <summary>
		/// The program started as game server (AndroidHost --standalone, from the tests' output
		/// folder), once it listens.
		/// </summary>
		private static Process StartGameServer(string arguments)
		{
			// The host is looked for next to the test assemblies, in the tests' output folder.
			string host = Path.Combine(AppContext.BaseDirectory, "AndroidHost.dll");
			// Falls back to "dotnet" resolved from PATH when the variable is not set.
			string dotnet = Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet";
			// All engine options arrive already joined with ':' and are passed as one quoted
			// argument after --standalone.
			Process process = Process.Start(new ProcessStartInfo(dotnet, $"\"{host}\" --standalone \"{arguments}\"")
			{
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				UseShellExecute = false,
			});
			string line;
			// Skips log lines until the listening message; ReadLine returns null if the process
			// closes its output first, which ends the loop early.
			while ((line = process.StandardOutput.ReadLine()) != null && !line.Contains("Game server listening"))
			{
			}
			// A null line means the server exited or closed its log without ever listening, so the
			// test fails here instead of timing out on the link.
			Assert.NotNull(line);
			// Keeps draining its log so the server never blocks on a full pipe.
			process.StandardOutput.ReadToEndAsync();
			process.StandardError.ReadToEndAsync();
			return process;
		}

		[Fact]
		public void QuickLaunchFindsTheGameServerThatOpensASessionForTheClient()
		{
			// The same port goes to the backend as the advertised game server and to the server
			// process as -Port, which is what lets quick launch find it.
			int port = OnlineServerFixture.FreePort();
			// The server gets both data folders plus a super credential and password, and it
			// reports to the same backend as the client.
			using (OnlineServerFixture backend = new OnlineServerFixture($"--game-server 127.0.0.1:{port}"))
			using (Process server = StartGameServer($"-DataPaths={NetData};{GameData}:-GameAssembliesFile=GameAssemblies.txt:-Server:-Headless:-Port={port}:-SuperCredential=gameapi:server:-SuperPassword=pw:-EnvironmentSwitcherUrl={backend.EnvironmentSwitcher}"))
			{
				// Nesting orders the teardown: the client application is destroyed, then the
				// server process is killed, then the backend is disposed by its using.
				try
				{
					// The first element is the root folder; QuickLaunch makes the client ask the
					// backend for a server instead of using a fixed one.
					GameApplication application = MainLoop.Start(MainLoop.ModeType.Standalone, new[] { EngineTests.RepoRoot, $"-DataPaths={NetData};{GameData}", "-ClientMode=QuickLaunch", $"-EnvironmentSwitcherUrl={backend.EnvironmentSwitcher}" }, false);
					try
					{
						ClientLink link = application.World.GetClient().CurrentClientLink;
						// The client then loads the server's level (its scene components restart).
						bool loaded = false;
						// The handler is attached before waiting so a load that completes during
						// RunUntil is not missed.
						application.World.LoadedScene += (sender, e) => loaded = true;
						Assert.True(EngineTests.RunUntil(() => link.IsReady && loaded));
						// Matching the port proves the room chosen by quick launch is the process
						// started above.
						Assert.Equal(port, link.Room.Port);
						// FedId is cast to string to compare it with the connection's FedId.
						Assert.Equal((string)application.World.GetAuthentication().FedId, link.Connection.FedId);
						Assert.NotNull(application.World.GetServerTime());

						// A leaderboard read by a connected client runs on the server, with the
						// session that the server opened for that client.
						Session session = application.World.GetAuthentication().Session;
						// The score is posted straight through the client's own session service,
						// so the read below has an entry to find.
						EngineTests.Wait(session.GetService<LeaderboardService>().GetLeaderboard("Stage1").PostScore(700));
						LeaderboardsComponent.LeaderboardRequestResponse top = null;
						application.World.GetGlobalComponent<LeaderboardsComponent>().GetLeaderboard(x => top = x, "Stage1", LeaderboardsComponent.RequestMethod.Top);
						Assert.True(EngineTests.RunUntil(() => top != null));
						// The player's own entry carries the client's FedId, showing the server
						// acted with the session it opened for that client.
						Assert.Equal(session.FedId, top.Data.myEntry.Credential);
					}
					finally
					{
						GameApplication.Destroy();
					}
				}
				finally
				{
					server.Kill();
				}
			}
		}

		[Fact]
		public void DebugSimpleServerLinkReachesTheGameServerStartedWithoutCredentials()
		{
			int port = OnlineServerFixture.FreePort();
			// Unlike quick launch, neither the backend nor the server gets a game-server address
			// or super credential.
			using (OnlineServerFixture backend = new OnlineServerFixture())
			using (Process server = StartGameServer($"-DataPaths={GameData}:-GameAssembliesFile=GameAssemblies.txt:-Server:-Headless:-Port={port}:-EnvironmentSwitcherUrl={backend.EnvironmentSwitcher}"))
			{
				try
				{
					// A new unique temp folder is used as root instead of the repository root.
					string root = Path.Combine(Path.GetTempPath(), "NetTests-" + Guid.NewGuid().ToString("N"));
					GameApplication application = MainLoop.Start(MainLoop.ModeType.Standalone, new[] { root, $"-DataPaths={GameData}", $"-EnvironmentSwitcherUrl={backend.EnvironmentSwitcher}" }, false);
					try
					{
						GameClientComponent client = application.World.GetGlobalComponent<GameClientComponent>();
						// Single throws unless exactly one link has Id "ss".
						ClientLink link = client.Links.Single(x => x.Id == "ss");
						// The port must be set before StartSimpleServer so the link dials the
						// process started above.
						link.Settings.ServerPort = port;
						GameClientComponent.StartSimpleServer();
						// The server answers the handshake once it has opened a session for the client's FedId.
						Assert.True(EngineTests.RunUntil(() => link.IsReady));
						Assert.Equal((string)application.World.GetAuthentication().FedId, link.Connection.FedId);
						// Six bytes sent reliably must report a positive result once the link is
						// ready.
						Assert.True(client.SendToSS(new ArraySegment<byte>(new byte[] { 4, 5, 6, 7, 8, 9 }), TransportProtocol.Reliable) > 0);
					}
					finally
					{
						EngineTests.Stop();
					}
				}
				finally
				{
					server.Kill();
				}
			}
		}

		[Fact]
		public void ClanCreatedThroughTheGameIsFoundBySearchAndJoinedByASecondPlayer()
		{
			using (OnlineServerFixture backend = new OnlineServerFixture())
			{
				// Offline client mode on Clan.level; the clan calls go straight to the backend.
				GameApplication application = MainLoop.Start(MainLoop.ModeType.Standalone, new[] { EngineTests.RepoRoot, $"-DataPaths={NetData};{GameData}", "-Level=Clan.level", "-ClientMode=Offline", $"-EnvironmentSwitcherUrl={backend.EnvironmentSwitcher}" }, false);
				try
				{
					World world = application.World;
					ClanComponent clans = world.LevelComponents.GetComponent<ClanComponent>();
					// An anonymous session must be open before the clan component can finish
					// initializing.
					Assert.True(EngineTests.Wait(world.GetAuthentication().OpenAnonymousSession(CancellationToken.None)));
					Assert.True(EngineTests.RunUntil(() => clans.IsInitialized));

					Assert.Equal(ClanOperationResult.Success, EngineTests.Wait(clans.CreateClan(CancellationToken.None, "Night Steppers", "Clan", "Dance all night")));
					// Single fails if the search returns no clan or more than one.
					Clan found = EngineTests.Wait(clans.SearchClans(CancellationToken.None, "Clan", "Steppers")).Single();
					Assert.Equal(clans.Clan.Id, found.Id);
					Assert.Equal(ClanOperationResult.Success, EngineTests.Wait(clans.UpdateClan(CancellationToken.None, "Night Steppers", "Dance all day")));

					using (Federation federation = new Federation("garronia-test", backend.EnvironmentSwitcher))
					{
						// A second federation with a fresh anonymous credential and its own device
						// name acts as a different player.
						Session second = EngineTests.Wait(federation.OpenSession(new Credential(CredentialType.anonymous, Guid.NewGuid().ToString("N")), "pw", "device-2"));
						Assert.True(EngineTests.Wait(second.GetService<ClanService>().JoinClan(CancellationToken.None, found.Id)).IsSuccessStatusCode);
						Clan joined = EngineTests.Wait(second.GetService<ClanService>().GetClan(CancellationToken.None, found.Id, true));
						Assert.True(joined.IsInClan(second.FedId));
						// After the join, the clan lists both the second player and the game's own
						// player.
						Assert.True(joined.IsInClan(world.GetAuthentication().FedId));
					}
				}
				finally
				{
					GameApplication.Destroy();
				}
			}
		}

		[Fact]
		public void BestScorePostedByTheProfileIsReadBackFromTheLeaderboard()
		{
			using (OnlineServerFixture backend = new OnlineServerFixture())
			{
				// Only the Leaderboards subfolder of the test data is added in front of the game
				// data.
				GameApplication application = MainLoop.Start(MainLoop.ModeType.Standalone, new[] { EngineTests.RepoRoot, $"-DataPaths={Path.Combine(NetData, "Leaderboards")};{GameData}", $"-EnvironmentSwitcherUrl={backend.EnvironmentSwitcher}" }, false);
				try
				{
					World world = application.World;
					AuthenticationComponent authentication = world.GetAuthentication();
					Assert.True(EngineTests.Wait(authentication.OpenAnonymousSession(CancellationToken.None)));
					// The cast gives access to LoadPlayerProfile, which the returned interface
					// does not expose.
					PlayerProfileManagerComponent profiles = (PlayerProfileManagerComponent)world.GetProfileManager();
					PlayerProfileComponent profile = EngineTests.Wait(profiles.LoadPlayerProfile(authentication.Session, CancellationToken.None)).GetComponent<PlayerProfileComponent>();

					profile.PostScore("Stage1", 500);
					LeaderboardsComponent leaderboards = world.GetGlobalComponent<LeaderboardsComponent>();
					LeaderboardsComponent.LeaderboardRequestResponse top = null;
					// Each poll asks again and runs five frames, because the board can still be
					// empty just after the post; the null-conditional comparison stays false until
					// entries exist.
					Assert.True(EngineTests.RunUntil(() =>
					{
						leaderboards.GetLeaderboard(x => top = x, "Stage1", LeaderboardsComponent.RequestMethod.Top);
						EngineTests.NativeStub_RunFrames(5, 0);
						return top?.Data?.entries.Count > 0;
					}));
					Assert.Equal(LeaderboardsComponent.LeaderboardRequestResponse.RequestStatus.Success, top.Status);
					// Scores come back as text, so 500 is compared as "500".
					Assert.Equal("500", top.Data.entries[0].Score);
					Assert.Equal(authentication.FedId, top.Data.entries[0].Credential);

					LeaderboardsComponent.LeaderboardRequestResponse aroundMe = null;
					// AroundMe is requested only after Top shows the entry, so the player's own
					// row is expected to be present.
					leaderboards.GetLeaderboard(x => aroundMe = x, "Stage1", LeaderboardsComponent.RequestMethod.AroundMe);
					Assert.True(EngineTests.RunUntil(() => aroundMe != null));
					Assert.Equal("500", aroundMe.Data.myEntry.Score);
				}
				finally
				{
					GameApplication.Destroy();
				}
			}
		}

		[Fact]
		public void DuelClientLoadsTheStageThroughTheServerWhichSavesThePlayersScore()
		{
			using (OnlineServerFixture backend = new OnlineServerFixture())
			{
				string root = Path.Combine(Path.GetTempPath(), "NetTests-" + Guid.NewGuid().ToString("N"));
				// Embedded mode runs the server world in the same application; it gets the super
				// credential because no separate server process exists.
				GameApplication application = MainLoop.Start(MainLoop.ModeType.Standalone, new[] { root, $"-DataPaths={GameData}", "-ClientMode=Embedded", "-SuperCredential=gameapi:server", "-SuperPassword=pw", $"-EnvironmentSwitcherUrl={backend.EnvironmentSwitcher}" }, false);
				// Read after Start so the save folder of this run is captured and can be deleted
				// once the application is gone.
				string saves = GlfStream.SavePath;
				try
				{
					World client = application.World;
					Assert.True(EngineTests.RunUntil(() => client.GetClient().CurrentClientLink.IsReady));
					// Embedded mode adds a server world beside the client's, and Single requires
					// exactly one.
					World server = application.Worlds.Single(x => x.IsServer == true);
					Credential fedId = client.GetAuthentication().FedId;
					// The client's own profile is loaded once the server's has come.
					Assert.NotNull(EngineTests.Wait(client.GetProfileManager().GetUserComponentAsync<PlayerProfileComponent>(CancellationToken.None)));

					// As the stage and dancer selections and the versus screen ask it.
					StageListComponent stages = client.SceneComponents.GetComponent<StageListComponent>();
					// The music for the stage is generated and the dancer chosen before LoadStage,
					// in the order the menus use.
					EngineTests.Wait(stages.GenerateMusicForStageToServer("Stage1", CancellationToken.None));
					EngineTests.Wait(client.SceneComponents.GetComponent<CharactersComponent>().SelectCharacterAsync("Red01", CancellationToken.None));
					stages.LoadStage("Stage1");
					string stage = stages.GetStageData("Stage1").Path;
					// Both worlds must have moved to the stage's level, which shows the client
					// loaded it through the server.
					Assert.True(EngineTests.RunUntil(() => server.CurrentLevelPath == stage && client.CurrentLevelPath == stage));

					// The client's profile is the one that the server keeps for its FedId.
					client.GetProfileComponent().SetScore("Stage1", stages.CurrentMusicId, 500, GameResult.WIN);
					// The score set on the client is checked in the profile the server keeps under
					// the client's FedId.
					Assert.True(EngineTests.RunUntil(() => server.GetProfileComponent(fedId).GetBestScore("Stage1") == 500));
					// The save file name is the fixed prefix followed by the URL-encoded FedId.
					string save = Path.Combine(saves, "doff." + fedId.ToUrlEncodedString());
					// Polls because the file is written some time after the score changes on the
					// server.
					Assert.True(EngineTests.RunUntil(() => File.Exists(save) && File.ReadAllText(save).Contains("500")));
				}
				finally
				{
					GameApplication.Destroy();
					// Deleted after Destroy so nothing still writes into the folder.
					Directory.Delete(saves, true);
				}
			}
		}

		[Fact]
		public void EmbeddedServerSynchronizesAValueAndAnswersARemoteRequest()
		{
			// -Offline with Probe.level; the server comes from an embedded world, as the worlds
			// list below shows.
			GameApplication application = MainLoop.Start(MainLoop.ModeType.Standalone, new[] { EngineTests.RepoRoot, $"-DataPaths={NetData};{GameData}", "-Level=Probe.level", "-Offline" }, false);
			try
			{
				World client = application.World;
				Assert.True(EngineTests.RunUntil(() => client.GetClient().CurrentClientLink.IsReady));
				World server = application.Worlds.Single(x => x.IsServer == true);
				// Only the server's copy is changed; the client's must receive it through
				// synchronization.
				server.LevelComponents.GetComponent<NetProbeComponent>().Value = 42;
				// The client loads the server's level again as it learns it, so its probe is looked
				// up each time.
				Assert.True(EngineTests.RunUntil(() => client.LevelComponents?.GetComponent<NetProbeComponent>()?.Value == 42));
				// Fetched only after the value arrived, which also means the client's level has
				// settled.
				NetProbeComponent probe = client.LevelComponents.GetComponent<NetProbeComponent>();

				// No source is passed, so the call starts on the client and is forwarded to the
				// server.
				Task<string> answer = probe.Ask("value", CancellationToken.None);
				Assert.True(EngineTests.RunUntil(() => answer.IsCompleted));
				// The text names the server and the synchronized value, proving the body ran
				// remotely.
				Assert.Equal("value: 42 from the server", answer.Result);
			}
			finally
			{
				GameApplication.Destroy();
			}
		}
	}
}
