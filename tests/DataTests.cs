/*
 * Tests that the data tables, the weighted song pick, score-driven unlocks and the main menu popup
 * thresholds read the test worlds together with the game's own data. Each test builds its World
 * through Start on a fresh temporary root and calls EngineTests.Stop in a finally block. The
 * persistence test reuses one root across two starts and calls GameApplication.Destroy in between,
 * so the second start reads the save that the first one wrote.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Game;
using Game.Menu;
using Game.Player;
using Ixtarex.Engine;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The game's tables, stages, dancers and the player's progress, on the worlds of
	/// tests/Data/Data (scene components and levels) over the game's data (the workbook, the
	/// default profile). Each test starts from its own root folder, so from its own save folder.
	/// </summary>
	[Collection("GameApplication")]
	public class DataTests : IClassFixture<OnlineServerFixture>
	{
		private readonly OnlineServerFixture server;

		/// <summary>
		/// The source is created when the instance is constructed, so the 60-second limit starts
		/// counting then. xUnit builds a new instance for each test, so each test gets its own
		/// limit.
		/// </summary>
		private readonly CancellationToken ct = new CancellationTokenSource(TimeSpan.FromSeconds(60)).Token;

		public DataTests(OnlineServerFixture server)
		{
			this.server = server;
		}

		/// <summary>
		/// The "N" format gives 32 hex digits with no dashes, so each call names a new folder under
		/// the temp path. The folder itself is not created here.
		/// </summary>
		private static string NewRoot() => Path.Combine(Path.GetTempPath(), "DataTests-" + Guid.NewGuid().ToString("N"));

		private World Start(string root, string level)
		{
			// The two folders are joined with ';' into one -DataPaths value, with the test worlds
			// listed first and Game/Data second.
			string data = Path.Combine(EngineTests.RepoRoot, "tests", "Data", "Data") + ";" + Path.Combine(EngineTests.RepoRoot, "Game", "Data");
			// The root is the first argument, and the level name gets the "Levels/" prefix, so
			// "Empty.level" is passed as "-Level=Levels/Empty.level". Only the World of the
			// started application is returned.
			return MainLoop.Start(MainLoop.ModeType.Standalone, new[] { root, "-DataPaths=" + data, "-Level=Levels/" + level, "-EnvironmentSwitcherUrl=" + server.EnvironmentSwitcher }, false).World;
		}

		[Fact]
		public void TablesAreReadBySheetNameAndAMissingSheetFails()
		{
			World world = Start(NewRoot(), "Empty.level");
			try
			{
				StageListComponent stages = world.SceneComponents.GetComponent<StageListComponent>();
				StageData stage = stages.GetStageData("Stage3");
				Assert.Equal(20, stage.StaminaLossForMiss);
				Assert.Equal(MusicDifficulty.HARD, stage.Difficulty);
				Assert.True(stage.Display);
				Assert.False(world.SceneComponents.GetComponent<CharactersComponent>().DancersData["Gold01"].UseAsBot);

				// Asking for a sheet name the workbook doesn't have throws KeyNotFoundException,
				// and its message names both the sheet and the workbook path.
				KeyNotFoundException e = Assert.Throws<KeyNotFoundException>(() => stages.GetTable<StageMusicDataCollection>("Stage9_Music"));
				Assert.Contains("Stage9_Music", e.Message);
				Assert.Contains("Design/Gameplay.xlsx", e.Message);
			}
			finally
			{
				EngineTests.Stop();
			}
		}

		[Fact]
		public void ScoresUnlockStagesAndDancersAndAreReadBackAtTheNextStart()
		{
			string root = NewRoot();
			World world = Start(root, "Empty.level");
			// The save path is read right after the first start and kept to check the save file
			// later.
			string saves = GlfStream.SavePath;
			try
			{
				PlayerProfileComponent profile = EngineTests.LoadProfile(world, ct);
				// One 1200-point win gives 30 trophies, which is not enough to unlock Stage3 or
				// Gold01.
				profile.SetScore("Stage1", "Song1", 1200, GameResult.WIN);
				Assert.Equal(30, profile.Trophies);
				Assert.Null(profile.GetStageData("Stage3"));
				// If no dancer comes back, ?? true counts it as locked.
				Assert.True(profile.GetDancer("Gold01")?.Locked ?? true);

				// These two further results raise the trophies from 30 to 60, which unlocks Stage3
				// and Gold01.
				profile.SetScore("Stage1", "Song1", 900, GameResult.WIN);
				profile.SetScore("Stage1", "Song1", 500, GameResult.DRAW);
				Assert.Equal(60, profile.Trophies);
				Assert.NotNull(profile.GetStageData("Stage3"));
				Assert.False(profile.GetDancer("Gold01").Locked);
				Assert.True(File.Exists(Path.Combine(saves, "doff")));
				// Destroy is called here rather than Stop, and root is kept, so the next Start
				// loads the same save folder.
				GameApplication.Destroy();

				world = Start(root, "Empty.level");
				profile = EngineTests.LoadProfile(world, ct);
				// The best score stays 1200 even though later scores were lower. MatchesPlayed
				// counts all three results, the draw included.
				Assert.Equal(1200, profile.GetBestScore("Stage1"));
				Assert.Equal(60, profile.Trophies);
				Assert.Equal(3, profile.MatchesPlayed);
				Assert.NotNull(profile.GetStageData("Stage3"));
				Assert.False(profile.GetDancer("Gold01").Locked);
			}
			finally
			{
				EngineTests.Stop();
			}
		}

		[Fact]
		public void StageSongIsPickedByWeight()
		{
			World world = Start(NewRoot(), "Empty.level");
			try
			{
				StageListComponent stages = world.SceneComponents.GetComponent<StageListComponent>();
				var picked = new HashSet<string>();
				for (int i = 0; i < 100; i++)
				{
					// Stage2_Music weighs Song2 0 and Song3 2; Stage1_Music Song1 1 and Song2 3.
					Assert.Equal("Song3", EngineTests.Wait(stages.GenerateMusicForStageToServer("Stage2", ct)));
					// Both Stage1 songs have nonzero weights, so over 100 picks each is expected
					// to show up at least once.
					picked.Add(EngineTests.Wait(stages.GenerateMusicForStageToServer("Stage1", ct)));
				}
				Assert.Equal(new HashSet<string> { "Song1", "Song2" }, picked);
				// The last pick for Stage2 is stored in the profile's stage data as NextMusicId.
				Assert.Equal("Song3", world.GetProfileComponent().GetStageData("Stage2").NextMusicId);
			}
			finally
			{
				EngineTests.Stop();
			}
		}

		[Fact]
		public void MainMenuPopupsShowAtTheirTrophiesUntilSeen()
		{
			World world = Start(NewRoot(), "MainMenu.level");
			try
			{
				MainMenuComponent menu = world.LevelComponents.GetComponent<MainMenuComponent>();
				PlayerProfileComponent profile = world.GetProfileComponent();
				// 59 trophies is just below the rate-us threshold and 60 reaches it. The survey
				// needs 100.
				profile.Trophies = 59;
				Assert.False(menu.ShouldShowRateUsPopup());
				profile.Trophies = 60;
				Assert.True(menu.ShouldShowRateUsPopup());
				Assert.False(menu.ShouldShowSurveyPopup());
				profile.Trophies = 100;
				Assert.True(menu.ShouldShowSurveyPopup());

				// Once both popups are marked seen, neither shows any more, even at 100 trophies.
				profile.AddRateUsPopupSeen();
				profile.AddSurveyPopupSeen();
				Assert.False(menu.ShouldShowRateUsPopup());
				Assert.False(menu.ShouldShowSurveyPopup());
			}
			finally
			{
				EngineTests.Stop();
			}
		}
	}
}
