/*
 * Plays an offline battle through the game's screens using simulated touches, frames and keys,
 * then checks scores, effects, menus and the saved profile. StartBattle gives each test a new game
 * on an empty level with a loaded profile, a chosen dancer and song, and Stage1 loaded.
 * PlayToResult then runs frames until the result screen is on top, touching at most one cue on its
 * beat and recording the player's beat results from the manager's events. Tap turns the centre of
 * a control's hit rectangle into screen coordinates for the touch stub. A class fixture shares one
 * online backend among the tests, and each test ends with EngineTests.Stop.
 */
using System;
using System.Collections.Generic;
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
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using UserInterface.Controls.Beat;
using UserInterface.Controls.Buttons.Base;
using UserInterface.Controls.Menus.Popups;
using UserInterface.Gofers;
using UserInterface.Gofers.Flow;
using UserInterface.Controls.Menus;
using UserInterface.Root;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The offline battle through RootGameplay on the shipped battle level (Game/Data), after
	/// the dancer and the song are picked as the menus pick them.
	/// </summary>
	[Collection("GameApplication")]
	public class ScreensTests : IClassFixture<OnlineServerFixture>
	{
		private readonly OnlineServerFixture server;

		/// <summary>
		/// xUnit creates a class instance for each test, so every test gets its own 120-second
		/// limit for the waits that take this token.
		/// </summary>
		private readonly CancellationToken ct = new CancellationTokenSource(TimeSpan.FromSeconds(120)).Token;

		public ScreensTests(OnlineServerFixture server)
		{
			this.server = server;
		}

		/// <summary>
		/// Starts the game on an empty level, loads the player's profile, picks the dancer Blue01 and
		/// Stage1's song as the character selection and the versus screen do, and loads Stage1.
		/// </summary>
		private World StartBattle()
		{
			// The sound engine's assembly holds the scene components' global actor.
			_ = typeof(Ixtarex.VSS.AudioGlobalActorComponent).Assembly;
			// A new unique temp folder is used as root so earlier runs leave nothing behind for
			// this one.
			string root = Path.Combine(Path.GetTempPath(), "ScreensTests-" + Guid.NewGuid().ToString("N"));
			// The screens test data is listed before the game data, joined with ';'.
			string data = Path.Combine(EngineTests.RepoRoot, "tests", "Data", "Screens") + ";" + Path.Combine(EngineTests.RepoRoot, "Game", "Data");
			// Starting on Levels/Empty.level also gives the level that the exit and forfeit tests
			// expect to return to.
			World world = MainLoop.Start(MainLoop.ModeType.Standalone, new[] { root, "-DataPaths=" + data, "-Level=Levels/Empty.level", "-EnvironmentSwitcherUrl=" + server.EnvironmentSwitcher }, false).World;
			EngineTests.LoadProfile(world, ct);
			// The selection and music generation get a longer wait limit of 60.
			EngineTests.Wait(world.SceneComponents.GetComponent<CharactersComponent>().SelectCharacterAsync("Blue01", ct), 60);
			StageListComponent stages = world.SceneComponents.GetComponent<StageListComponent>();
			EngineTests.Wait(stages.GenerateMusicForStageToServer("Stage1", ct), 60);
			stages.LoadStage("Stage1");
			// The battle is ready once the level's SWF component has a RootGameplay as its root.
			Assert.True(EngineTests.RunUntil(() => Root(world) != null, 20));
			return world;
		}

		/// <summary>
		/// The null-conditionals and the as-cast make this return null until the battle level is
		/// loaded, so it can be polled.
		/// </summary>
		private static RootGameplay Root(World world) => world.LevelComponents?.GetComponent<SubSWFComponent>()?.Root as RootGameplay;

		private static GameplayManagerComponent Manager(World world) => world.LevelComponents.GetComponent<GameplayManagerComponent>();

		private static T Find<T>(DisplayObjectContainer container, string name) where T : DisplayObject => container.GetChildByName(name) as T;

		/// <summary>
		/// A tap (down then up) at the centre of the object's hit area, in screen pixels.
		/// </summary>
		private static void Tap(InteractiveObject target)
		{
			Rectangle area = target.HitRect;
			// For a hit rectangle at X 10, Y 20 that is 40 wide and 30 high, the local point is
			// (30, 35) before conversion to global coordinates.
			Vector2 at = target.LocalToGlobal(new Vector2(area.X + area.Width / 2, area.Y + area.Height / 2));
			// Each touch is followed by one frame, so the down and the up are handled in separate
			// frames.
			EngineTests.NativeStub_Touch(0, at.X, at.Y);
			EngineTests.NativeStub_RunFrames(1, 0);
			EngineTests.NativeStub_Touch(2, at.X, at.Y);
			EngineTests.NativeStub_RunFrames(1, 0);
		}

		/// <summary>
		/// The beat cues on screen (the beat sequence control's container in the gameplay layer).
		/// </summary>
		private static BeatActionControl[] Cues(RootGameplay root)
		{
			// The gameplay layer is whichever direct child of the root holds a child named
			// BeatSequenceControl.
			DisplayObjectContainer layer = root.Children.OfType<DisplayObjectContainer>().FirstOrDefault(x => x.GetChildByName("BeatSequenceControl") != null);
			DisplayObjectContainer container = Find<DisplayObjectContainer>(Find<DisplayObjectContainer>(layer, "BeatSequenceControl"), "BeatActionControlsContainer");
			return container.Children.OfType<BeatActionControl>().ToArray();
		}

		/// <summary>
		/// Plays the battle to its result: the first tap cue of the player is touched on its beat,
		/// the others are left alone; touched gets its action and the label of its result effect
		/// once the cue has shown its result. Gives the results of the player's beats by action.
		/// </summary>
		private Dictionary<string, BeatActionResult.ResultType> PlayToResult(World world, Dictionary<string, string> touched)
		{
			RootGameplay root = Root(world);
			GameplayManagerComponent manager = Manager(world);
			var results = new Dictionary<string, BeatActionResult.ResultType>();
			manager.OnBeatActionEnded += (s, e) =>
			{
				// Only the player's beats are kept; a later end for the same action id overwrites
				// the earlier result.
				if (e.Player.IsPlayer)
					results[e.BeatActionEvent.Action.Id] = e.BeatActionEvent.Result.Type;
			};
			Assert.True(EngineTests.RunUntil(() =>
			{
				// Once one cue has been touched, the dictionary is no longer empty and no other
				// cue is tapped.
				if (touched.Count == 0)
				{
					// A cue qualifies from 20 ms before its action's time; for an action at 1000
					// ms, that is from 980 ms on.
					BeatActionControl cue = Cues(root).FirstOrDefault(x => x.GetType().Name == "BeatActionPointControl" && !x.IsDisabled && x.BeatPattern != null
						&& x.CurrentTime >= x.BeatPattern.CurrentAction.Time - Time.FromMilliseconds(20));
					if (cue != null)
					{
						// A null entry is stored before the tap so the next poll cannot pick
						// another cue; the effect's label replaces it later.
						touched[cue.ActionId] = null;
						cue.BeatPattern.OnActionUpdated += (s, e) =>
						{
							// The label is read when this cue's action ends, after the cue has
							// shown its result.
							if (e.IsActionEnd && e.Action.Id == cue.ActionId)
								touched[cue.ActionId] = cue.FXClip.CurrentLabel;
						};
						Tap(cue);
					}
				}
				// The poll ends once a ResultScreen is on top of the menu stack, with a limit of
				// 90.
				return root.MenuStack.Top is ResultScreen;
			}, 90));
			return results;
		}

		[Fact]
		public void BattleEndsOnTheResultScreenWithTheTouchedCueScoredItsEffectAtTheResultsLabelAndTheWinnerSaved()
		{
			World world = StartBattle();
			try
			{
				GameplayManagerComponent manager = Manager(world);
				ScoringComponent scoring = world.LevelComponents.GetComponent<ScoringComponent>();
				var touched = new Dictionary<string, string>();
				GameplayEndedEventArgs ended = null;
				manager.OnGameplayEnded += (s, e) => ended = e;
				Dictionary<string, BeatActionResult.ResultType> results = PlayToResult(world, touched);

				// Exactly one cue must have been touched.
				var tap = Assert.Single(touched);
				Assert.True(results[tap.Key] > BeatActionResult.ResultType.MISS);
				// A result above BAD must show its name in lower case as the effect label, and a
				// BAD result must show "miss".
				Assert.Equal(results[tap.Key] > BeatActionResult.ResultType.BAD ? results[tap.Key].ToString().ToLowerInvariant() : "miss", tap.Value);
				// At least one untouched beat of the player must be scored as a miss.
				Assert.Contains(BeatActionResult.ResultType.MISS, results.Where(x => x.Key != tap.Key).Select(x => x.Value));
				Assert.True(scoring.GetScore(manager.Player.Id) > 0);
				Assert.True(scoring.GetScore(manager.Opponent.Id) > 0);
				ResultScreen result = (ResultScreen)Root(world).MenuStack.Top;
				// The result screen holds the same event arguments that the manager raised when
				// the battle ended.
				Assert.Same(ended, result.Result);
				Assert.NotNull(ended.Winner);
				PlayerProfileComponent profile = world.GetProfileComponent();
				// The player's final score becomes the stage's best score in the profile.
				Assert.Equal(scoring.GetScore(manager.Player.Id), profile.GetBestScore("Stage1"));
			}
			finally
			{
				EngineTests.Stop();
			}
		}

		[Fact]
		public void RematchPlaysTheBattleAgainOnceAndExitReturnsToTheMenuLevel()
		{
			World world = StartBattle();
			try
			{
				RootGameplay root = Root(world);
				GameplayManagerComponent manager = Manager(world);
				PlayToResult(world, new Dictionary<string, string>());
				// The handlers are attached only after the first battle, so only the rematch is
				// counted.
				int started = 0, pushed = 0;
				manager.OnGameplayStarted += (s, e) => started++;
				// A change counts only when its menu is a ResultScreen and that screen is on top
				// after the change.
				root.MenuStack.StackChanged += (s, e) => pushed += e.Menu is ResultScreen && root.MenuStack.Top == e.Menu ? 1 : 0;
				ResultScreen result = (ResultScreen)root.MenuStack.Top;
				BaseButton restart = Find<BaseButton>(result, "RestartButton");
				Tap(restart);

				// The restart has already happened within Tap's frames: one new start, with the
				// menu stack emptied.
				Assert.Equal(1, started);
				Assert.Equal(0, root.MenuStack.Count);
				PlayToResult(world, new Dictionary<string, string>());
				// The rematch must show the result screen exactly once.
				Assert.Equal(1, pushed);
				Assert.Equal(1, root.MenuStack.Count);

				BaseButton exit = Find<BaseButton>((ResultScreen)root.MenuStack.Top, "ExitButton");
				Tap(exit);
				Assert.True(EngineTests.RunUntil(() => world.CurrentLevelPath == "Levels/Empty.level", 20));
			}
			finally
			{
				EngineTests.Stop();
			}
		}

		[Fact]
		public void BackKeyAsksToForfeitAndForfeitingEndsTheBattleAsALossAndLeaves()
		{
			World world = StartBattle();
			try
			{
				RootGameplay root = Root(world);
				GameplayEndedEventArgs ended = null;
				Manager(world).OnGameplayEnded += (s, e) => ended = e;
				// The battle must be running before the back key is sent.
				Assert.True(EngineTests.RunUntil(() => Manager(world).IsSequencerStarted, 20));
				EngineTests.NativeStub_Key((int)InputManager.Key.Back);
				EngineTests.NativeStub_RunFrames(1, 0);
				// The prompt comes from the root's PopupStack gofer, which is null-checked.
				Prompt prompt = root.GetGofer<PopupStack>()?.Top as Prompt;
				Assert.NotNull(prompt);
				Assert.Equal("Forfeit battle?", prompt.MessageTextField.Text);
				// Confirming leads to a loss and a return to the empty level.
				Tap(prompt.YesButton);
				Assert.True(EngineTests.RunUntil(() => world.CurrentLevelPath == "Levels/Empty.level", 20));
				Assert.True(ended.Loser.IsPlayer);
				PlayerProfileComponent profile = world.GetProfileComponent();
				// A forfeit still counts as one match played and as one loss for the dancer
				// Blue01.
				Assert.Equal(1, profile.MatchesPlayed);
				Assert.Equal(1, profile.GetDancer("Blue01").TimesLost);
			}
			finally
			{
				EngineTests.Stop();
			}
		}
	}
}
