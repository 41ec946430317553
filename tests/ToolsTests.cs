/*
 * Three xUnit tests that each boot a standalone game on a temporary root directory with the
 * shipped game data, find one level component, drive it, and check what it produced. Every test
 * follows the same order: start the loop, act and assert inside try, then shut the engine down
 * before deleting the temporary directory in finally. Sharing the "GameApplication" collection
 * keeps these tests from running in parallel with others in that collection. The class fixture's
 * server is used only by the debug battle test.
 */
using System.IO;
using System.Linq;
using Game;
using Game.Gameplay;
using Game.Gameplay.Beat2Bone;
using Ixtarex.Engine;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The tools of the shipped tools level (Levels/Tools.level) and the debug battle start
	/// (Levels/DebugBattle.level).
	/// </summary>
	[Collection("GameApplication")]
	public class ToolsTests : IClassFixture<OnlineServerFixture>
	{
		/// <summary>
		/// Shared across this class's tests; only its EnvironmentSwitcher value is read, passed as
		/// a command-line argument.
		/// </summary>
		private readonly OnlineServerFixture server;

		private static string GameData => Path.Combine(EngineTests.RepoRoot, "Game", "Data");

		public ToolsTests(OnlineServerFixture server)
		{
			this.server = server;
		}

		[Fact]
		public void TheGeneratorWritesTheSongsHoldersWithTheirPresets()
		{
			string written = Directory.CreateTempSubdirectory().FullName;
			// Pre-creates the output folder that the test later polls for Robot.tx.
			Directory.CreateDirectory(Path.Combine(written, "Templates", "B2B", "BonesPresets", "Song1"));
			// The temp folder is listed in -DataPaths before the shipped data, so the generated
			// EDM.tx can later be loaded by its relative path.
			World world = MainLoop.Start(MainLoop.ModeType.Standalone, new[] { written, "-DataPaths=" + written + ";" + GameData, "-Level=Levels/Tools.level" }, false).World;
			try
			{
				BeatToBoneGeneratorComponent generator = world.LevelComponents.AllComponents.OfType<BeatToBoneGeneratorComponent>().Single();
				EngineTests.NativeStub_RunFrames(1, 0);
				generator.MidiIdOverride = "Song1";
				generator.VerbGenerateMusic();
				// RunUntil keeps running frames until the condition holds; wrapping it in
				// Assert.True makes a timeout fail the test.
				Assert.True(EngineTests.RunUntil(() => File.Exists(Path.Combine(written, "Templates", "B2B", "BonesPresets", "Song1", "Robot.tx"))));
				BeatToBonePresetDicoInfo info = world.LevelComponents.AddGameObjectFromFile("Templates/B2B/BonesPresets/Song1/EDM.tx").GetComponent<BeatToBoneTemplateHolderComponent>().PresetInfo;
				Assert.Contains("EDM_move_1_469", info.Presets.Keys);
				// Every generated preset must place the right hand bone at Z equal to 2.
				Assert.All(info.Presets.Values, x => Assert.Equal(2, x.BonesPositions["Bip01 R Hand"].Z));
			}
			finally
			{
				GameApplication.Destroy();
				Directory.Delete(written, true);
			}
		}

		[Fact]
		public void UpdatingACachedPoseWithoutANewIdKeepsIt()
		{
			string root = Directory.CreateTempSubdirectory().FullName;
			World world = MainLoop.Start(MainLoop.ModeType.Standalone, new[] { root, "-DataPaths=" + GameData, "-Level=Levels/Tools.level" }, false).World;
			try
			{
				AnimationCacheComponent cache = world.LevelComponents.AllComponents.OfType<AnimationCacheComponent>().Single();
				EngineTests.NativeStub_RunFrames(1, 0);
				cache.SelectedPreset = "Idle";
				cache.UpdatePreset();
				// Assert.Single fails unless exactly one preset is saved, then returns it.
				Assert.Equal("Idle", Assert.Single(cache.SavedPresets).Id);
			}
			finally
			{
				GameApplication.Destroy();
				Directory.Delete(root, true);
			}
		}

		[Fact]
		public void TheDebugBattleLevelPlaysItsFixedDuelToTheResult()
		{
			string root = Directory.CreateTempSubdirectory().FullName;
			World world = MainLoop.Start(MainLoop.ModeType.Standalone, new[] { root, "-DataPaths=" + GameData, "-Level=Levels/DebugBattle.level", "-EnvironmentSwitcherUrl=" + server.EnvironmentSwitcher }, false).World;
			try
			{
				GameplayManagerDebugComponent manager = world.LevelComponents.GetComponent<GameplayManagerDebugComponent>();
				GameplayEndedEventArgs ended = null;
				// ended stays null until the event fires, which is the condition the loop below
				// waits on.
				manager.OnGameplayEnded += (sender, e) => ended = e;
				Assert.True(EngineTests.RunUntil(() => ended != null, 60));
				Assert.Equal(new[] { "Blue01", "Red01" }, new[] { manager.Player, manager.Opponent }.Select(x => x.DancerInfo.Id));
				Assert.Equal("Song1", world.SceneComponents.GetComponent<StageListComponent>().CurrentMusicId);
			}
			finally
			{
				// This test shuts down with EngineTests.Stop rather than GameApplication.Destroy.
				EngineTests.Stop();
				Directory.Delete(root, true);
			}
		}
	}
}
