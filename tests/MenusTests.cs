/*
 * UI tests that boot the game on Game/Data in standalone mode and drive the menus through
 * simulated touches and key presses. They find the one RootMeta among the active SubSWFComponents
 * and check which menu or popup is on top of its stacks. Boot starts the application and runs two
 * frames. Tap turns an object's area into screen coordinates, sends two touches at its centre and
 * runs one frame. Tests that need persistence boot twice on one root with GameApplication.Destroy
 * in between, and every test ends with EngineTests.Stop.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Game.Gameplay.Components.Menus;
using Game.Player;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Newtonsoft.Json.Linq;
using UserInterface.Controls.Containers;
using UserInterface.Controls.Menus;
using UserInterface.Controls.Menus.Base;
using UserInterface.Controls.Menus.Debug;
using UserInterface.Controls.Menus.Popups;
using UserInterface.Gofers;
using UserInterface.Gofers.Tracking;
using UserInterface.Menus.Debug;
using UserInterface.Root;
using UserInterface.Root.Layers;
using Xunit;

namespace Tests
{
	/// <summary>
	/// As the launcher does before the engine starts: the screens' assembly is loaded, so the display
	/// types are known by their short names (RootMeta in the shipped first level) in every test.
	/// </summary>
	internal static class UserInterfaceLoad
	{
		/// <summary>
		/// A module initializer runs once when the test assembly loads, before any test code.
		/// </summary>
		[ModuleInitializer]
		internal static void Load()
		{
			// RunClassConstructor runs UserInterfaceDll's static constructor now. It does nothing
			// if that constructor has already run.
			RuntimeHelpers.RunClassConstructor(typeof(UserInterface.UserInterfaceDll).TypeHandle);
		}
	}

	/// <summary>
	/// The menus through the real roots on the shipped data (Game/Data): the first level's
	/// MainSWFComponent stage holding RootMeta, touched where the screen shows them.
	/// </summary>
	[Collection("GameApplication")]
	public class MenusTests : IClassFixture<OnlineServerFixture>
	{
		private readonly OnlineServerFixture server;

		/// <summary>
		/// This is created per test instance, so each test gets its own 60-second budget for
		/// profile loads.
		/// </summary>
		private readonly CancellationToken ct = new CancellationTokenSource(TimeSpan.FromSeconds(60)).Token;

		public MenusTests(OnlineServerFixture server)
		{
			this.server = server;
		}

		/// <summary>
		/// Starts the game on its data in a fresh save folder and runs its first frames.
		/// </summary>
		private GameApplication Boot(string root = null)
		{
			// A new root is made only when the caller passes none. Passing the same root again
			// reuses its save folder.
			root = root ?? Path.Combine(Path.GetTempPath(), "MenusTests-" + Guid.NewGuid().ToString("N"));
			GameApplication application = MainLoop.Start(MainLoop.ModeType.Standalone, new[] { root, "-DataPaths=" + Path.Combine(EngineTests.RepoRoot, "Game", "Data"), "-EnvironmentSwitcherUrl=" + server.EnvironmentSwitcher }, false);
			// Two frames run before returning, so callers start from an application that has
			// already stepped.
			EngineTests.NativeStub_RunFrames(2, 0);
			return application;
		}

		/// <summary>
		/// The root is looked up again on every access, so it finds the new root after a reboot.
		/// Single throws if no RootMeta is active, or more than one is.
		/// </summary>
		private static RootMeta Meta => GameApplication.Instance.World.EnumerateActiveComponents<SubSWFComponent>().Select(c => c.Root).OfType<RootMeta>().Single();

		/// <summary>
		/// Touches the middle of the object's touch area (else its drawing) on the screen and runs a frame.
		/// </summary>
		private static void Tap(InteractiveObject target)
		{
			// HitRect is used when it is valid, and LocalBounds otherwise, both converted to
			// screen space. For example, an area at (100,200) of size 40x20 gives a centre of
			// (120,210).
			Rectangle area = target.LocalToGlobal(target.HitRect.IsValid ? target.HitRect : target.LocalBounds);
			EngineTests.NativeStub_Touch(0, area.Center.X, area.Center.Y);
			// Both touches are queued at the same point before the single frame that handles them.
			EngineTests.NativeStub_Touch(2, area.Center.X, area.Center.Y);
			EngineTests.NativeStub_RunFrames(1, 0);
		}

		[Fact]
		public void BootShowsTheMainMenuWithTheSavedProfilesTrophies()
		{
			string root = Path.Combine(Path.GetTempPath(), "MenusTests-" + Guid.NewGuid().ToString("N"));
			GameApplication application = Boot(root);
			EngineTests.LoadProfile(application.World, ct).SetScore("Stage1", "Song1", 1200, Game.GameResult.WIN);
			// Destroying the application keeps the root, so the second Boot reads the save with
			// the 30 trophies.
			GameApplication.Destroy();

			application = Boot(root);
			try
			{
				EngineTests.LoadProfile(application.World, ct);
				Assert.IsType<MainMenu>(Meta.MenuStack.Top);
				DisplayObjectContainer trophies = (DisplayObjectContainer)((DisplayObjectContainer)Meta.GetChildByName("TopBar")).GetChildByName("TrophiesCount");
				// The count may update only after some frames. RunUntil's result is ignored here,
				// so the next line does the actual check.
				EngineTests.RunUntil(() => ((Textended)trophies.GetChildByName("Count")).Text == "30");
				Assert.Equal("30", ((Textended)trophies.GetChildByName("Count")).Text);
			}
			finally
			{
				EngineTests.Stop();
			}
		}

		/// <summary>
		/// The boot level holds what the stage list reads for the maxima: each stage's is its
		/// song's MaxScore (Stage2_Music plays only Song3; Stage1_Music Song1 or Song2).
		/// </summary>
		[Fact]
		public void TheStagesMaximaComeFromTheirSongsAtBoot()
		{
			GameApplication application = Boot();
			try
			{
				Game.StageListComponent stages = application.World.SceneComponents.GetComponent<Game.StageListComponent>();
				Assert.Equal(7000, stages.GetStageMaxScore("Stage2"));
				Assert.Contains(stages.GetStageMaxScore("Stage1"), new[] { 5000, 6000 });
			}
			finally
			{
				EngineTests.Stop();
			}
		}

		[Fact]
		public void PlayLeadsToTheDisplayedStagesWhereALockedOneDoesNotOpen()
		{
			GameApplication application = Boot();
			try
			{
				EngineTests.LoadProfile(application.World, ct);
				Tap(((MainMenu)Meta.MenuStack.Top).PlayButton);
				StageSelection selection = Assert.IsType<StageSelection>(Meta.MenuStack.Top);
				// A fresh profile shows three stages. The tile at data index 2 is locked, so
				// tapping it leaves the selection on top.
				Assert.Equal(3, selection.StagesList.DataSource.Count);

				Tap((InteractiveObject)selection.StagesList.GetItemByDataIndex(2));
				Assert.Same(selection, Meta.MenuStack.Top);
			}
			finally
			{
				EngineTests.Stop();
			}
		}

		[Fact]
		public void AStageLeadsToTheDancersAndADancerToTheVersusWithABotThatLoadsTheStage()
		{
			GameApplication application = Boot();
			try
			{
				EngineTests.LoadProfile(application.World, ct);
				Tap(((MainMenu)Meta.MenuStack.Top).PlayButton);
				StageSelection stages = (StageSelection)Meta.MenuStack.Top;
				// Data index 1 is Stage2, as the CurrentStageId check below confirms.
				Tap((InteractiveObject)stages.StagesList.GetItemByDataIndex(1));
				// The character screen is pushed after some frames, so this waits for it instead
				// of checking at once.
				EngineTests.RunUntil(() => Meta.MenuStack.Top is CharacterSelection);
				CharacterSelection dancers = Assert.IsType<CharacterSelection>(Meta.MenuStack.Top);
				Game.StageListComponent stageList = stages.StageListComponent;
				Assert.Equal("Stage2", stageList.CurrentStageId);

				ScrollingList list = (ScrollingList)dancers.GetChildByName("CharactersList");
				// Data index 1 in the characters list selects Red01.
				Tap((InteractiveObject)list.GetItemByDataIndex(1));
				Assert.Equal("Red01", dancers.ListSelectedDancer?.Specs.Id);
				Tap((InteractiveObject)dancers.GetChildByName("PlayButton"));
				EngineTests.RunUntil(() => Meta.MenuStack.Top is VersusScreen);
				VersusScreen versus = Assert.IsType<VersusScreen>(Meta.MenuStack.Top);
				// The opponent field holds one of the four names the bot can get.
				Assert.Contains(versus.OpponentNameField.Text, new[] { "Nadia", "Mateo", "Yuki", "Lars" });

				string path = stageList.GetStageData("Stage2").Path;
				// The level path may be null while a level loads, so ?. with == true keeps the
				// wait from throwing.
				EngineTests.RunUntil(() => application.World.CurrentLevelPath?.EndsWith(path) == true);
				Assert.EndsWith(path, application.World.CurrentLevelPath);
			}
			finally
			{
				EngineTests.Stop();
			}
		}

		[Fact]
		public void StageTilesShowTheirEnglishNameAndAnIdWithoutTextShowsAsItself()
		{
			Boot();
			try
			{
				// No profile is loaded here, because only the tile labels are checked.
				Tap(((MainMenu)Meta.MenuStack.Top).PlayButton);
				StageSelection selection = Assert.IsType<StageSelection>(Meta.MenuStack.Top);
				Textended label = (Textended)((DisplayObjectContainer)selection.StagesList.GetItemByDataIndex(1)).GetChildByName("LabelSprite");
				Assert.Equal("Stage 2", label.Text);
				Assert.True(label.Visible);

				// With a string ID that has no text, the label shows the ID itself.
				label.StringID = "NO_SUCH_ID";
				Assert.Equal("NO_SUCH_ID", label.Text);
			}
			finally
			{
				EngineTests.Stop();
			}
		}

		private static UserInterface.Gofers.Flow.PopupStack Popups => Meta.GetGofer<UserInterface.Gofers.Flow.PopupStack>();

		/// <summary>
		/// Loads the player's profile and accepts the legal notice that then shows.
		/// </summary>
		private PlayerProfileComponent AcceptLegalNotice(GameApplication application)
		{
			PlayerProfileComponent profile = EngineTests.LoadProfile(application.World, ct);
			// This waits for the first popup and taps its Yes. The cast throws if the popup on top
			// is not the Disclaimer.
			EngineTests.RunUntil(() => Popups.Count > 0);
			Tap(((Disclaimer)Popups.Top).YesButton);
			return profile;
		}

		/// <summary>
		/// Gives the player the trophies, then goes to the stages and back, so the main menu is ready again.
		/// </summary>
		private static void BackToTheMainMenuWith(PlayerProfileComponent profile, int trophies)
		{
			// Trophies are set directly. The round trip through the stage screen and Back brings
			// the main menu up again, where the popup checks below expect it to use the new count.
			profile.Trophies = trophies;
			Tap(((MainMenu)Meta.MenuStack.Top).PlayButton);
			EngineTests.NativeStub_Key((int)InputManager.Key.Back);
		}

		[Fact]
		public void LegalNoticeShowsOnTheMainMenuUntilAccepted()
		{
			GameApplication application = Boot();
			try
			{
				PlayerProfileComponent profile = EngineTests.LoadProfile(application.World, ct);
				EngineTests.RunUntil(() => Popups.Count > 0);
				Disclaimer disclaimer = Assert.IsType<Disclaimer>(Popups.Top);
				Tap(disclaimer.YesButton);
				// Accepting the notice counts it as seen once and closes the popup.
				Assert.Equal(1, profile.Popups.LegalPopupSeen);
				Assert.Equal(0, Popups.Count);

				// After a round trip to the stages and back, the notice does not reappear.
				Tap(((MainMenu)Meta.MenuStack.Top).PlayButton);
				EngineTests.NativeStub_Key((int)InputManager.Key.Back);
				Assert.IsType<MainMenu>(Meta.MenuStack.Top);
				Assert.Equal(0, Popups.Count);
			}
			finally
			{
				EngineTests.Stop();
			}
		}

		[Fact]
		public void AcceptedLegalNoticeIsNotShownAgainAtASecondBootWithTheSameSaveFolder()
		{
			string root = Path.Combine(Path.GetTempPath(), "MenusTests-" + Guid.NewGuid().ToString("N"));
			GameApplication application = Boot(root);
			AcceptLegalNotice(application);
			GameApplication.Destroy();

			application = Boot(root);
			try
			{
				bool ready = false;
				// The handler is attached before the profile loads, so the MainMenuReady event
				// can't be missed. Using |= keeps ready true once it is set.
				Meta.GetGofer<UITracker>().UIEvent += (sender, e) => ready |= e.ID == "MainMenuReady";
				PlayerProfileComponent profile = EngineTests.LoadProfile(application.World, ct);
				Assert.True(EngineTests.RunUntil(() => ready));
				Assert.Equal(0, Popups.Count);
				Assert.Equal(1, profile.Popups.LegalPopupSeen);
			}
			finally
			{
				EngineTests.Stop();
			}
		}

		[Fact]
		public void AppPreferencesAreReadAtStartAndTheClientsValuesSaved()
		{
			string root = Path.Combine(Path.GetTempPath(), "MenusTests-" + Guid.NewGuid().ToString("N"));
			// The preferences file lives under LocalApplicationData/Ixtarex/<root folder name>. It
			// is written before Boot so that startup reads it.
			string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Ixtarex", Path.GetFileName(root), AppPreferences.FileName);
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllText(file, "{ \"FriendCode\": \"ABC123\" }");
			GameApplication application = Boot(root);
			try
			{
				Assert.Equal("ABC123", Game.GameDll.DebugAppPref.FriendCode);
				PlayerProfileComponent profile = EngineTests.LoadProfile(application.World, ct);
				// Once the profile loads, the file's FriendCode is replaced by the player's alias.
				Assert.Equal(profile.Alias, (string)JObject.Parse(File.ReadAllText(file))["FriendCode"]);
			}
			finally
			{
				EngineTests.Stop();
			}
		}

		[Fact]
		public void RateUsShowsFromItsTrophiesUntilAnswered()
		{
			GameApplication application = Boot();
			try
			{
				PlayerProfileComponent profile = AcceptLegalNotice(application);
				// 60 trophies brings up the rate-us Prompt. Answering No counts it as seen, so the
				// second round trip shows nothing.
				BackToTheMainMenuWith(profile, 60);
				Prompt rate = Assert.IsType<Prompt>(Popups.Top);
				Tap(rate.NoButton);
				Assert.Equal(1, profile.Popups.RateUsPopupSeenCount);

				BackToTheMainMenuWith(profile, 60);
				Assert.Equal(0, Popups.Count);
			}
			finally
			{
				EngineTests.Stop();
			}
		}

		[Fact]
		public void SurveyAcceptedOpensItsAddressWithTheFedId()
		{
			GameApplication application = Boot();
			StringWriter output = new StringWriter();
			TextWriter console = Console.Out;
			// The console is captured to read the message about opening the address. It is
			// restored in finally before Stop.
			Console.SetOut(output);
			try
			{
				PlayerProfileComponent profile = AcceptLegalNotice(application);
				BackToTheMainMenuWith(profile, 100);
				Tap(Assert.IsType<KillswitchPopup>(Popups.Top).YesButton);
				Assert.Equal(1, profile.Popups.SurveyPopupSeen);
				// The FedId is URL-encoded before it is appended to the address.
				Assert.Contains("Opening url https://survey.example.com/garronia?fedid=" + System.Web.HttpUtility.UrlEncode((string)application.World.GetAuthentication().FedId), output.ToString());
			}
			finally
			{
				Console.SetOut(console);
				EngineTests.Stop();
			}
		}

		[Fact]
		public void BackOnTheMainMenuAsksToQuitAndYesExits()
		{
			GameApplication application = Boot();
			try
			{
				AcceptLegalNotice(application);
				// Back on the main menu brings up a quit Prompt. After Yes, asking for a frame
				// returns 0 instead of the frame count.
				EngineTests.NativeStub_Key((int)InputManager.Key.Back);
				Prompt prompt = Assert.IsType<Prompt>(Popups.Top);
				Tap(prompt.YesButton);
				Assert.Equal(0, EngineTests.NativeStub_RunFrames(1, 0));
			}
			finally
			{
				EngineTests.Stop();
			}
		}

		[Fact]
		public void TutorialScreensTurnOnTapsAndEndInTheMainMenuAfterTheLastPage()
		{
			GameApplication application = Boot();
			try
			{
				EngineTests.LoadProfile(application.World, ct);
				application.World.LoadLevelFromFile("Levels/Tuto.level");
				// This returns null until the tutorial level's container is active, so it can be
				// polled.
				Func<TutorialScreensContainer> tuto = () => application.World.EnumerateActiveComponents<SubSWFComponent>().Select(c => c.Root).OfType<TutorialScreensContainer>().SingleOrDefault();
				EngineTests.RunUntil(() => tuto() != null);
				TutorialScreensContainer screens = tuto();
				Tap(screens);
				Tap(screens);
				// Two taps move the tutorial to frame 2. The third tap leaves the last page and
				// loads Start.level with the main menu on top.
				Assert.Equal(2, screens.Swf.CurrentFrame);

				Tap(screens);
				// RootMeta is missing while Start.level loads, so ?. keeps the wait from throwing.
				EngineTests.RunUntil(() => application.World.EnumerateActiveComponents<SubSWFComponent>().Select(c => c.Root).OfType<RootMeta>().SingleOrDefault()?.MenuStack.Top is MainMenu);
				Assert.Equal("Levels/Start.level", application.World.CurrentLevelPath);
				Assert.IsType<MainMenu>(Meta.MenuStack.Top);
			}
			finally
			{
				EngineTests.Stop();
			}
		}

		[Fact]
		public void LeaderboardListsTheBackendsRowsWithThePlayersOwn()
		{
			GameApplication application = Boot();
			try
			{
				// Posts 500 points for Stage1 under this fresh profile.
				EngineTests.LoadProfile(application.World, ct).PostScore("Stage1", 500);
				Game.LeaderboardsComponent.LeaderboardRequestResponse posted = null;
				Assert.True(EngineTests.RunUntil(() =>
				{
					// The request is sent again on each poll, with five frames to answer it, until
					// the backend returns at least one entry.
					application.World.GetGlobalComponent<Game.LeaderboardsComponent>().GetLeaderboard(x => posted = x, "Stage1", Game.LeaderboardsComponent.RequestMethod.Top);
					EngineTests.NativeStub_RunFrames(5, 0);
					return posted?.Data?.entries.Count > 0;
				}));

				// Pushing the Leaderboard with "Stage1" makes it request that stage's rows. One
				// row is expected, holding the player's own score.
				Meta.MenuStack.Push(typeof(Leaderboard), "Stage1");
				ScrollingList rows = (ScrollingList)Meta.MenuStack.Top.GetChildByName("LeaderboardList");
				Assert.True(EngineTests.RunUntil(() => rows.DataSource?.Count > 0));
				Assert.Equal(1, rows.DataSource.Count);
			}
			finally
			{
				EngineTests.Stop();
			}
		}

		[Fact]
		public void DebugButtonOpensTheDebugMenuWhoseScenesEntryListsAndLoadsTheScenes()
		{
			GameApplication application = Boot();
			try
			{
				// The debug button belongs to the MainSWFComponent root, which has its own
				// MenuStack separate from RootMeta's.
				RootMainSWF main = (RootMainSWF)application.World.SceneComponents.GetComponent<MainSWFComponent>().Root;
				Tap(((DebugLayer)main.GetChildByName("DebugLayer")).DebugMenuButton);
				DebugMenu menu = Assert.IsType<DebugMenu>(main.MenuStack.Top);
				// Tapping the SCENES entry adds one LoadScene_ button per scene, and tapping a
				// button loads that scene's level.
				Tap((InteractiveObject)menu.GetChildByName("SCENES"));
				Assert.NotNull(menu.GetChildByName("LoadScene_Benchmark_01"));
				Tap((InteractiveObject)menu.GetChildByName("LoadScene_GymBase"));
				Assert.Equal("Scenes/Gyms/GymBase.level", application.World.CurrentLevelPath);
			}
			finally
			{
				EngineTests.Stop();
			}
		}
	}
}
