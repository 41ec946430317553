using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Game;
using Game.Gameplay;
using Game.Gameplay.Components.Menus;
using Game.Player;
using Ixtarex.Engine;
using UserInterface.Controls.Menus;
using UserInterface.Root;
using Xunit;
using Xunit.Abstractions;

namespace Tests
{
	/// <summary>
	/// The offline battle through RootGameplay on the shipped battle level (001_Game/Data), after
	/// the dancer and the song are picked as the menus pick them.
	/// </summary>
	[Collection("GameApplication")]
	public class ScreensTests : IClassFixture<OnlineServerFixture>
	{
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int NativeStub_RunFrames(int maxFrames, double maxSeconds);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void NativeStub_Touch(int phase, float x, float y);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void NativeStub_Key(int key);

		private readonly OnlineServerFixture server;
		private readonly ITestOutputHelper output;

		private readonly CancellationToken ct = new CancellationTokenSource(TimeSpan.FromSeconds(120)).Token;

		public ScreensTests(OnlineServerFixture server, ITestOutputHelper output)
		{
			this.server = server;
			this.output = output;
		}

		/// <summary>
		/// Runs frames until the condition holds or the time is up.
		/// </summary>
		private static bool RunUntil(Func<bool> condition, double seconds)
		{
			DateTime end = DateTime.UtcNow.AddSeconds(seconds);
			while (!condition() && DateTime.UtcNow < end)
			{
				NativeStub_RunFrames(1, 0);
				Thread.Sleep(2);
			}
			return condition();
		}

		private static T Run<T>(Task<T> task)
		{
			RunUntil(() => task.IsCompleted, 60);
			return task.Result;
		}

		private static void Run(Task task)
		{
			RunUntil(() => task.IsCompleted, 60);
			task.Wait();
		}

		/// <summary>
		/// Starts the game on an empty level, loads the player's profile, picks the first dancer and
		/// Stage1's song as the character selection and the versus screen do, and loads Stage1.
		/// </summary>
		private World StartBattle()
		{
			string root = Path.Combine(Path.GetTempPath(), "ScreensTests-" + Guid.NewGuid().ToString("N"));
			string data = Path.Combine(EngineTests.RepoRoot, "tests", "Data", "Screens") + ";" + Path.Combine(EngineTests.RepoRoot, "001_Game", "Data");
			World world = MainLoop.Start(MainLoop.ModeType.Standalone, new[] { root, "-DataPaths=" + data, "-Level=Levels/Empty.level", "-EnvironmentSwitcherUrl=" + server.EnvironmentSwitcher }, false).World;
			AuthenticationComponent authentication = world.GetAuthentication();
			Assert.True(Run(authentication.Connect(ct)));
			Run(((PlayerProfileManagerComponent)world.GetProfileManager()).LoadPlayerProfile(authentication.Session, ct));
			Run(world.SceneComponents.GetComponent<CharactersComponent>().SelectCharacterAsync("Blue01", ct));
			StageListComponent stages = world.SceneComponents.GetComponent<StageListComponent>();
			Run(stages.GenerateMusicForStageToServer("Stage1", ct));
			stages.LoadStage("Stage1");
			Assert.True(RunUntil(() => Root(world) != null, 20));
			return world;
		}

		private static void Stop()
		{
			string saves = GlfStream.SavePath;
			GameApplication.Destroy();
			Directory.Delete(saves, true);
		}

		private static RootGameplay Root(World world) => world.LevelComponents?.GetComponent<SubSWFComponent>()?.Root as RootGameplay;

		private static GameplayManagerComponent Manager(World world) => world.LevelComponents.GetComponent<GameplayManagerComponent>();

		[Fact]
		public void BattleEndsOnTheResultScreen()
		{
			World world = StartBattle();
			try
			{
				RootGameplay root = Root(world);
				bool ended = RunUntil(() => root.MenuStack.Top is ResultScreen, 60);
				GameplayManagerComponent manager = Manager(world);
				output.WriteLine("ended {0} ready {1} started {2} score {3}/{4}", ended, manager.IsReady, manager.IsSequencerStarted,
					world.LevelComponents.GetComponent<ScoringComponent>().GetScore(manager.Player.Id), world.LevelComponents.GetComponent<ScoringComponent>().GetScore(manager.Opponent.Id));
				Assert.True(ended);
			}
			finally
			{
				Stop();
			}
		}
	}
}
