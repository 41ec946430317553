/*
 * Boots the game in standalone mode through MainLoop.Start and checks its start, its component
 * lifecycle, its log switches, the server's CRM settings and a failed start. Frames only advance
 * when a test calls NativeStub_RunFrames, so RunUntil steps one frame at a time until a condition
 * holds, and Wait builds on it because the game's task continuations run inside those frames. Only
 * one GameApplication exists per process, so every test destroys it in a finally block, and the
 * collection runs these tests without parallelism.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using Game;
using Game.Player;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Xunit;

namespace Tests
{
	/// <summary>
	/// GameApplication is one per process and the template manager is shared: these tests run
	/// alone, after the others.
	/// </summary>
	[CollectionDefinition("GameApplication", DisableParallelization = true)]
	public class GameApplicationCollection
	{
	}

	/// <summary>
	/// Records the lifecycle calls that the world makes (tests/Data/Engine/Lifecycle.level).
	/// </summary>
	internal class LifecycleProbeComponent : Component
	{
		/// <summary>
		/// Static, so it keeps entries across starts; a test that reads it must clear it before
		/// starting the game.
		/// </summary>
		public static readonly List<string> Calls = new List<string>();

		protected override void OnCreate() => Calls.Add("OnCreate");

		public override void OnStart() => Calls.Add("OnStart");

		public override void OnUpdate() => Calls.Add("OnUpdate");

		public override void OnStop() => Calls.Add("OnStop");

		protected override void OnDestroy() => Calls.Add("OnDestroy");
	}

	[Collection("GameApplication")]
	public class EngineTests
	{
		/// <summary>
		/// Each entry point binds to the native library with the cdecl convention; RunFrames
		/// returns how many frames it ran, which the first test expects to be 3 for 3 and 0 once
		/// the application is gone.
		/// </summary>
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int NativeStub_RunFrames(int maxFrames, double maxSeconds);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		internal static extern void NativeStub_Touch(int phase, float x, float y);

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		internal static extern void NativeStub_Key(int key);

		/// <summary>
		/// Returns a running count per generator and type, so BattleTests read it before and after
		/// a battle and compare the two.
		/// </summary>
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int NativeStub_Haptics(int generator, int type);

		/// <summary>
		/// Runs frames until the condition holds or the time is up.
		/// </summary>
		internal static bool RunUntil(Func<bool> condition, double seconds = 20)
		{
			// The deadline is checked only between frames, so one long frame can overrun it.
			DateTime end = DateTime.UtcNow.AddSeconds(seconds);
			while (!condition() && DateTime.UtcNow < end)
			{
				NativeStub_RunFrames(1, 0);
				// Lets real time pass between frames, since the song clock and timers read real
				// time.
				Thread.Sleep(2);
			}
			// Checked once more after the loop, so a condition that became true on the last frame
			// still counts as met.
			return condition();
		}

		/// <summary>
		/// Runs frames (the game's continuations run in them) until the task ends, then rethrows its fault.
		/// </summary>
		internal static void Wait(Task task, double seconds = 20)
		{
			// IsCompleted is also true for a faulted or canceled task; GetResult then rethrows the
			// task's own exception rather than an AggregateException.
			Assert.True(RunUntil(() => task.IsCompleted, seconds));
			task.GetAwaiter().GetResult();
		}

		/// <summary>
		/// Runs frames until the task ends and gives its result.
		/// </summary>
		internal static T Wait<T>(Task<T> task, double seconds = 20)
		{
			Assert.True(RunUntil(() => task.IsCompleted, seconds));
			return task.GetAwaiter().GetResult();
		}

		/// <summary>
		/// As the game client does offline: the anonymous session, then the player's profile.
		/// </summary>
		internal static PlayerProfileComponent LoadProfile(World world, CancellationToken ct)
		{
			AuthenticationComponent authentication = world.GetAuthentication();
			// Connect yields a bool, so a session that fails to open fails the test here.
			Assert.True(Wait(authentication.Connect(ct), 60));
			Wait(((PlayerProfileManagerComponent)world.GetProfileManager()).LoadPlayerProfile(authentication.Session, ct), 60);
			return world.GetProfileComponent();
		}

		/// <summary>
		/// Ends the game and drops its save folder.
		/// </summary>
		internal static void Stop()
		{
			// Read before Destroy, and Directory.Delete removes the folder recursively.
			string saves = GlfStream.SavePath;
			GameApplication.Destroy();
			Directory.Delete(saves, true);
		}

		internal static string RepoRoot
		{
			get
			{
				DirectoryInfo directory = new DirectoryInfo(AppContext.BaseDirectory);
				// Walks up from the test output folder through each parent until one holds the
				// solution file.
				while (!File.Exists(Path.Combine(directory.FullName, "Garronia.sln")))
				{
					directory = directory.Parent;
				}
				return directory.FullName;
			}
		}

		/// <summary>
		/// The game root: its Data folder is the data path.
		/// </summary>
		private static string GameRoot => Path.Combine(RepoRoot, "Game");

		[Fact]
		public void StartsFromTheGameDataRunsFramesAndStops()
		{
			GameApplication application = MainLoop.Start(MainLoop.ModeType.Standalone, new[] { GameRoot }, false);
			try
			{
				Assert.Equal(Path.Combine(GameRoot, "Data"), application.DataPath);
				// With no -Level argument the world opens Levels/Start.level.
				Assert.Equal("Levels/Start.level", application.World.CurrentLevelPath);
				Assert.Equal(PlayMode.Playing, application.World.PlayMode);
				Assert.Equal(3, NativeStub_RunFrames(3, 0));
			}
			finally
			{
				GameApplication.Destroy();
			}
			Assert.Null(GameApplication.Instance);
			// After Destroy no frame runs, so the call returns 0.
			Assert.Equal(0, NativeStub_RunFrames(1, 0));
		}

		/// <summary>
		/// The stand-in's device names no model: DevicesProfile.json's Default, Medium.json, is
		/// applied at start (its menu frame-rate cap among its options).
		/// </summary>
		[Fact]
		public void TheStartAppliesTheDevicesPerformanceProfile()
		{
			// Preset values, so the asserts show they were written by the start.
			DanceOffPerformanceProfile.g_finaleTypeDeviceProfile = "Unknown";
			FPSLimiter.MaxMenuFramerateLimit = 0;
			MainLoop.Start(MainLoop.ModeType.Standalone, new[] { GameRoot }, false);
			try
			{
				Assert.Equal("Medium.json", DanceOffPerformanceProfile.g_finaleTypeDeviceProfile);
				Assert.Equal(30, FPSLimiter.MaxMenuFramerateLimit);
			}
			finally
			{
				GameApplication.Destroy();
			}
		}

		[Fact]
		public void LevelComponentsAreCreatedStartedAndUpdatedInOrder()
		{
			LifecycleProbeComponent.Calls.Clear();
			string level = Path.Combine(RepoRoot, "tests", "Data", "Engine", "Lifecycle.level");
			MainLoop.Start(MainLoop.ModeType.Standalone, new[] { GameRoot, "-Level=" + level }, false);
			try
			{
				NativeStub_RunFrames(2, 0);
			}
			finally
			{
				GameApplication.Destroy();
			}
			// One OnUpdate for each of the two frames; OnStop and OnDestroy come from Destroy.
			Assert.Equal(new[] { "OnCreate", "OnStart", "OnUpdate", "OnUpdate", "OnStop", "OnDestroy" }, LifecycleProbeComponent.Calls);
		}

		[Fact]
		public void LogSettingsApplyTurnsALevelOff()
		{
			// The enabled levels are process-wide, so they are saved here and restored in finally
			// for later tests.
			Ixtarex.Logs.LogLevel levels = Ixtarex.Log.EnabledLevels;
			World world = MainLoop.Start(MainLoop.ModeType.Standalone, new[] { GameRoot }, false).World;
			try
			{
				Ixtarex.LogSettingsComponent settings = world.LevelComponents.AddComponent<Ixtarex.LogSettingsComponent>();
				settings.Info = false;
				settings.Apply();
				// Only the level set to false is turned off; Debug stays enabled.
				Assert.False(Ixtarex.Log.TestLogCategory(Ixtarex.Logs.LogLevel.Info));
				Assert.True(Ixtarex.Log.TestLogCategory(Ixtarex.Logs.LogLevel.Debug));
			}
			finally
			{
				Ixtarex.Log.EnabledLevels = levels;
				GameApplication.Destroy();
			}
		}

		[Fact]
		public void CrmServerSettingsLeaveTheDefaultConfigAsTheServerSentIt()
		{
			string crmFile = Path.GetTempFileName();
			// The server config has a default entry with level 1 and a keyed entry with level 2.
			File.WriteAllText(crmFile, "{ \"_ServerConfig\": { \"default\": { \"level\": 1 }, \"2011:58120:1.0.0:android:googleplay\": { \"level\": 2 } } }");
			using (OnlineServerFixture backend = new OnlineServerFixture("--crm " + crmFile))
			{
				// A new temporary folder is the game root, with the game data added through
				// -DataPaths; embedded client mode also runs a server world, which the test finds
				// below.
				GameApplication application = MainLoop.Start(MainLoop.ModeType.Standalone, new[] { Path.Combine(Path.GetTempPath(), "EngineTests-" + Guid.NewGuid().ToString("N")), "-DataPaths=" + Path.Combine(GameRoot, "Data"), "-ClientMode=Embedded", "-SuperCredential=gameapi:server", "-SuperPassword=pw", "-EnvironmentSwitcherUrl=" + backend.EnvironmentSwitcher }, false);
				try
				{
					Assert.True(RunUntil(() => application.World.GetClient().CurrentClientLink.IsReady));
					World server = application.Worlds.Single(x => x.IsServer == true);
					CRMServerSettingsComponent crm = server.SceneComponents.AddComponent<CRMServerSettingsComponent>();
					// The parameters take level 2 from the keyed entry while the campaign's
					// default entry still reads 1, so resolving them leaves the default as the
					// server sent it.
					Assert.Equal(2, (int)Wait(crm.GetGameParametersAsync(CancellationToken.None), 60)["level"]);
					Assert.Equal(1, (int)crm.GameCampaign["_ServerConfig"]["default"]["level"]);
				}
				finally
				{
					// Stop drops the save folder under the temporary root; the using block then
					// disposes the backend.
					Stop();
					File.Delete(crmFile);
				}
			}
		}

		[Fact]
		public void MissingLevelFailsTheStartWithTheTemplateError()
		{
			TemplateException e = Assert.Throws<TemplateException>(() => MainLoop.Start(MainLoop.ModeType.Standalone, new[] { GameRoot, "-Level=Levels/Missing.level" }, false));
			Assert.Contains("Levels/Missing.level", e.Message);
			// The failed start leaves no instance behind, so this test needs no Destroy.
			Assert.Null(GameApplication.Instance);
		}
	}
}
