using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Game;
using Game.Gameplay;
using Game.Player;
using Ixtarex.Engine;
using Xunit;
using Player = Game.Gameplay.Player;

namespace Tests
{
	/// <summary>
	/// Plays the part of the beat controls of the game's screens (005 BeatActionControl, not in the
	/// build yet): a touch on a cue goes to the sequencer as OnTouchBegin, OnTouchUpdate on every
	/// frame while held, and OnTouchEnd; the bots' simulated input of each started action is
	/// replayed the same way. A cue is a 100 px square around the point where it was pressed.
	/// </summary>
	internal sealed class BeatControls
	{
		private const float CueHalfSize = 50;

		private readonly SequencerComponent sequencer;

		private readonly Dictionary<BeatAction, (int TouchId, Vector2 Position)> held = new Dictionary<BeatAction, (int, Vector2)>();

		/// <summary>
		/// The actions the sequencer has shown, which take touches.
		/// </summary>
		public readonly HashSet<BeatAction> Started = new HashSet<BeatAction>();

		public BeatControls(GameplayManagerComponent manager, SequencerComponent sequencer)
		{
			this.sequencer = sequencer;
			manager.OnBeatActionUpdated += (sender, e) =>
			{
				BeatAction action = e.BeatActionEvent.Action;
				if (e.BeatActionEvent.IsStarting)
				{
					Started.Add(action);
					action.OnSimulateInputPress += (s, a) => Press(action, -1, a.Offset);
					action.OnSimulateInputMove += (s, a) => Move(action, held.TryGetValue(action, out var touch) ? touch.Position + a.Offset : a.Offset);
					action.OnSimulateInputRelease += (s, a) => Release(action, held.TryGetValue(action, out var touch) ? touch.Position + a.Offset : a.Offset);
				}
			};
		}

		private static BeatActionControlEventArgs Args(BeatAction action, int touchId, Vector2 position)
		{
			bool over = System.Math.Abs(position.X) <= CueHalfSize && System.Math.Abs(position.Y) <= CueHalfSize;
			return new BeatActionControlEventArgs(action.Id, position, position, over) { TouchID = touchId };
		}

		public void Press(BeatAction action, int touchId, Vector2 position)
		{
			held[action] = (touchId, position);
			sequencer.OnTouchBegin(action.Id, Args(action, touchId, position));
		}

		public void Move(BeatAction action, Vector2 position)
		{
			int touchId = held[action].TouchId;
			held[action] = (touchId, position);
			sequencer.OnTouchUpdate(action.Id, Args(action, touchId, position));
		}

		public void Release(BeatAction action, Vector2 position)
		{
			int touchId = held[action].TouchId;
			held.Remove(action);
			sequencer.OnTouchEnd(action.Id, Args(action, touchId, position));
		}

		/// <summary>
		/// The per-frame update of every held touch.
		/// </summary>
		public void Tick()
		{
			foreach (var touch in held.ToList())
			{
				sequencer.OnTouchUpdate(touch.Key.Id, Args(touch.Key, touch.Value.TouchId, touch.Value.Position));
			}
		}
	}

	/// <summary>
	/// A battle on the shipped Stage1 level, started the way the menus start one: the game boots
	/// through MainLoop, the stage's song is picked, the player's dancer chosen (the bot is the
	/// other playable dancer), the stage loaded and, once the gameplay is ready, started (as the
	/// gameplay screen does).
	/// </summary>
	internal sealed class Battle : IDisposable
	{
		public readonly List<(BeatAction Action, BeatActionResult Result, float Ms)> Ended = new List<(BeatAction, BeatActionResult, float)>();

		public readonly List<BeatActionResult> Updates = new List<BeatActionResult>();

		public GameplayEndedEventArgs End;

		public Battle(bool start = true, Action<StageData> stage = null)
		{
			MainLoop.Start(MainLoop.ModeType.Standalone, new[] { Path.Combine(EngineTests.RepoRoot, "Game") }, false);
			try
			{
				World = GameApplication.Instance.World;
				RunUntil(() => World.GetProfileComponent() != null, "the profile");
				Profile = World.GetProfileComponent();
				var stages = World.SceneComponents.GetComponent<StageListComponent>();
				var characters = World.SceneComponents.GetComponent<CharactersComponent>();
				EngineTests.Wait(stages.GenerateMusicForStageToServer("Stage1", CancellationToken.None), 30);
				EngineTests.Wait(characters.SelectCharacterAsync("Blue01", CancellationToken.None), 30);
				stage?.Invoke(stages.GetStageData("Stage1"));
				stages.LoadStage("Stage1");
				Manager = World.LevelComponents.GetComponent<GameplayOfflineBotManagerComponent>();
				Sequencer = World.LevelComponents.GetComponent<SequencerComponent>();
				Scoring = World.LevelComponents.GetComponent<ScoringComponent>();
				RunUntil(() => Manager.IsReady, "the gameplay ready");
				Human = Manager.Player;
				Bot = Manager.Opponent;
				Controls = new BeatControls(Manager, Sequencer);
				Manager.OnBeatActionUpdated += (s, e) => Updates.Add(e.BeatActionEvent.Result);
				Manager.OnBeatActionEnded += (s, e) => Ended.Add((e.BeatActionEvent.Action, e.BeatActionEvent.Result, Now));
				Manager.OnGameplayEnded += (s, e) => End = e;
				if (start)
				{
					Manager.Start();
				}
			}
			catch
			{
				GameApplication.Destroy();
				throw;
			}
		}

		public World World { get; }

		public PlayerProfileComponent Profile { get; }

		public GameplayOfflineBotManagerComponent Manager { get; }

		public SequencerComponent Sequencer { get; }

		public ScoringComponent Scoring { get; }

		public Player Human { get; }

		public Player Bot { get; }

		public BeatControls Controls { get; }

		public float Now => Sequencer.CurrentTime.Milliseconds;

		/// <summary>
		/// The actions of a player, in time order.
		/// </summary>
		public List<BeatAction> Actions(Player player) => Sequencer.BeatPatterns.SelectMany(x => x.Actions).Where(x => x.PlayerId == player.Id).OrderBy(x => x.Time.Milliseconds).ToList();

		/// <summary>
		/// Runs frames (the beat controls updating held touches after each) until the condition holds.
		/// </summary>
		public void RunUntil(Func<bool> condition, string what, double seconds = 30)
		{
			DateTime limit = DateTime.UtcNow.AddSeconds(seconds);
			while (!condition())
			{
				Assert.True(DateTime.UtcNow < limit, "Timed out waiting for " + what);
				EngineTests.NativeStub_RunFrames(1, 0);
				Controls?.Tick();
			}
		}

		/// <summary>
		/// Runs frames until the song is this far past the action's beat and the sequencer has
		/// shown the action (a long frame can pass the time before the sequencer's update sees it).
		/// </summary>
		public void RunUntilTime(BeatAction action, float offset = 0) => RunUntil(() => Now >= action.Time.Milliseconds + offset && Controls.Started.Contains(action), action + " + " + offset + " ms");

		public void Dispose()
		{
			GameApplication.Destroy();
		}
	}

	[Collection("GameApplication")]
	public class BattleTests
	{
		private static readonly Vector2 Cue = new Vector2(0, 0);

		/// <summary>
		/// Channels 1 to 3 of Music/Song1.mid (Channels sheet): three moves of 8 beats at 128 BPM,
		/// the second mirrored; a tap, a hold of one beat and a 30° swipe on beats 1, 2 and 4 of each
		/// move (the note on the first move's own start makes none); switches on beat 5 of the first two.
		/// </summary>
		[Fact]
		public void TheSongGivesThePatternsAndSwitchesOfItsChannels()
		{
			using (var battle = new Battle(start: false))
			{
				const float beat = 60000f / 128;
				foreach (Player player in new[] { battle.Human, battle.Bot })
				{
					List<BeatAction> actions = battle.Actions(player);
					Assert.Equal(9, actions.Count);
					for (int turn = 0; turn < 3; turn++)
					{
						float start = (2 + 8 * turn) * beat;
						BeatAction[] move = actions.Skip(3 * turn).Take(3).ToArray();
						Assert.Equal(new[] { BeatAction.BeatType.HIT, BeatAction.BeatType.HOLD, BeatAction.BeatType.SWIPE }, move.Select(x => x.Type));
						Assert.Equal(new[] { start + beat, start + 2 * beat, start + 4 * beat }, move.Select(x => x.Time.Milliseconds), new FloatComparer(0.5f));
						Assert.Equal(beat, ((BeatHold)move[1]).HoldDuration, 3);
						Assert.Equal(turn == 1 ? -150 : -30, ((BeatSwipe)move[2]).TargetAngle, 3);
						Assert.Equal(turn == 1, move[2].Animation.IsMirror);
					}
				}
				Assert.Equal(new[] { 7 * beat, 15 * beat }, battle.Sequencer.BeatEvents.OfType<BeatSwitch>().Select(x => x.Time.Milliseconds), new FloatComparer(0.5f));
				Assert.Equal(2, battle.Sequencer.GetSwitchesMaxCount());

				battle.Manager.Restart();
				Assert.Equal(2, battle.Sequencer.BeatEvents.OfType<BeatSwitch>().Count());
			}
		}

		/// <summary>
		/// The player's first tap, touched about this late after its beat: the window that holds
		/// the offset (Blue01's ScoringArea: Perfect ±50, Great ±100, Good ±150 ms; the level's Bad
		/// ±250 ms) gives the result, and its score (the level's Ranges) goes to the player. The
		/// song's clock is real time, so the offset is the one the touch really had (after a frame
		/// long enough to pass the fail time, a miss).
		/// </summary>
		[Theory]
		[InlineData(5)]
		[InlineData(75)]
		[InlineData(125)]
		[InlineData(200)]
		public void ATapIsGradedByTheWindowOfItsOffset(float offset)
		{
			using (var battle = new Battle())
			{
				BeatAction tap = battle.Actions(battle.Human)[0];
				battle.RunUntilTime(tap, offset);
				float touched = battle.Now - tap.Time.Milliseconds;
				battle.Controls.Press(tap, 1, Cue);
				battle.Controls.Release(tap, Cue);
				var window = new[] { (50f, BeatActionResult.ResultType.PERFECT, 100), (100f, BeatActionResult.ResultType.GREAT, 75), (150f, BeatActionResult.ResultType.GOOD, 50), (250f, BeatActionResult.ResultType.BAD, 25), (float.MaxValue, BeatActionResult.ResultType.MISS, 0) }.First(x => touched <= x.Item1);
				Assert.Equal(window.Item2, battle.Ended.Single(x => x.Action == tap).Result.Type);
				Assert.Equal(window.Item3, battle.Scoring.GetScore(battle.Human.Id));
			}
		}

		/// <summary>
		/// A tap left alone misses once its fail time has passed, and the miss costs the stage's
		/// StaminaLoss_Miss.
		/// </summary>
		[Fact]
		public void AnUntouchedBeatMissesAtItsFailTimeAndCostsStamina()
		{
			using (var battle = new Battle())
			{
				BeatAction tap = battle.Actions(battle.Human)[0];
				float stamina = battle.Human.Stamina;
				battle.RunUntil(() => battle.Ended.Any(x => x.Action == tap), "the miss");
				var miss = battle.Ended.Single(x => x.Action == tap);
				Assert.Equal(BeatActionResult.ResultType.MISS, miss.Result.Type);
				Assert.True(miss.Ms > tap.FailTime.Milliseconds);
				Assert.Equal(stamina - 10, battle.Human.Stamina);
			}
		}

		/// <summary>
		/// The stage's BeatFeedback has the device vibrate through the scene's haptic component: a
		/// perfect beat lightly (impact, light), a missed one as an error (notification, failure).
		/// The player's first tap is touched on its beat, the hold after it is left to miss.
		/// </summary>
		[Fact]
		public void PerfectAndMissedBeatsVibrateTheDevice()
		{
			int impacts = EngineTests.NativeStub_Haptics(0, 0), errors = EngineTests.NativeStub_Haptics(1, 2);
			using (var battle = new Battle())
			{
				List<BeatAction> actions = battle.Actions(battle.Human);
				battle.RunUntilTime(actions[0]);
				battle.Controls.Press(actions[0], 1, Cue);
				battle.Controls.Release(actions[0], Cue);
				battle.RunUntil(() => battle.Ended.Any(x => x.Action == actions[1]), "the missed hold");
				List<BeatActionResult.ResultType> results = battle.Ended.Select(x => x.Result.Type).ToList();
				Assert.Contains(BeatActionResult.ResultType.MISS, results);
				Assert.Equal(impacts + results.Count(x => x == BeatActionResult.ResultType.PERFECT), EngineTests.NativeStub_Haptics(0, 0));
				Assert.Equal(errors + results.Count(x => x == BeatActionResult.ResultType.MISS), EngineTests.NativeStub_Haptics(1, 2));
			}
		}

		/// <summary>
		/// The player's first hold, pressed on its beat: held for its length it pays the level's
		/// HoldScoreRefreshValue every HoldScoreRefreshTimeMs, then its start grade; lifted early it
		/// fails.
		/// </summary>
		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void AHoldPaysWhileHeldAndFailsWhenLifted(bool lift)
		{
			using (var battle = new Battle())
			{
				BeatHold hold = (BeatHold)battle.Actions(battle.Human)[1];
				battle.RunUntilTime(hold);
				battle.Controls.Press(hold, 1, Cue);
				battle.RunUntil(() => lift ? battle.Now > hold.Time.Milliseconds + 250 : battle.Ended.Any(x => x.Action == hold), "the hold");
				battle.Controls.Release(hold, Cue);
				var end = battle.Ended.Single(x => x.Action == hold);
				int ticks = battle.Updates.Count(x => x != null && x.Score == 5);
				if (lift)
				{
					Assert.Equal(BeatActionResult.ResultType.MISS, end.Result.Type);
					Assert.InRange(ticks, 1, 2);
					return;
				}
				Assert.True(end.Result.IsValid);
				Assert.True(end.Ms >= hold.Time.Milliseconds + hold.HoldDuration);
				Assert.InRange(ticks, 3, 4);
				Assert.Equal(end.Result.Score + 5 * ticks, battle.Scoring.GetScore(battle.Human.Id));
			}
		}

		/// <summary>
		/// The player's first hold, pressed after its window closed but before the next frame has
		/// failed it: the late press is its miss, reported as one and costing stamina.
		/// </summary>
		[Fact]
		public void AHoldPressedAfterItsWindowMisses()
		{
			using (var battle = new Battle())
			{
				BeatHold hold = (BeatHold)battle.Actions(battle.Human)[1];
				battle.RunUntilTime(hold, 150);
				float stamina = battle.Human.Stamina;
				SpinWait.SpinUntil(() => battle.Now > hold.FailTime.Milliseconds);
				Assert.DoesNotContain(battle.Ended, x => x.Action == hold);
				battle.Controls.Press(hold, 1, Cue);
				Assert.Equal(BeatActionResult.ResultType.MISS, battle.Ended.Single(x => x.Action == hold).Result.Type);
				Assert.Equal(stamina - 10, battle.Human.Stamina);
			}
		}

		/// <summary>
		/// The player's first swipe (its cue at -30°), begun on its beat: a drag of the level's
		/// SwipeMinLength or more along the cue gives the start grade; released shorter, or still
		/// short after SwipeMaxDurationMs, it fails. A misclick right after it, before the next
		/// frame, leaves its end as it is.
		/// </summary>
		[Theory]
		[InlineData(100f, 0f, BeatActionResult.ResultType.PERFECT)]
		[InlineData(40f, 0f, BeatActionResult.ResultType.MISS)]
		[InlineData(100f, 250f, BeatActionResult.ResultType.MISS)]
		public void ASwipeTooShortOrTooSlowFails(float length, float delay, BeatActionResult.ResultType result)
		{
			using (var battle = new Battle())
			{
				BeatSwipe swipe = (BeatSwipe)battle.Actions(battle.Human)[2];
				Vector2 drag = swipe.targetAngleVector * length;
				battle.RunUntilTime(swipe, -40);
				battle.Controls.Press(swipe, 1, Cue);
				battle.Controls.Move(swipe, Cue);
				battle.RunUntil(() => battle.Now > swipe.Time.Milliseconds - 40 + delay || battle.Ended.Any(x => x.Action == swipe), "the drag");
				if (!battle.Ended.Any(x => x.Action == swipe))
				{
					battle.Controls.Release(swipe, Cue + drag);
				}
				typeof(SequencerComponent).GetMethod("FailFromMisclick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(battle.Sequencer, null);
				var end = battle.Ended.Single(x => x.Action == swipe);
				Assert.Equal(result, end.Result.Type);
				Assert.True(end.Ms < swipe.FailTime.Milliseconds);
			}
		}

		/// <summary>
		/// A reload that finds no song (the stage has no current music) leaves no patterns; the
		/// sequencer started then still updates.
		/// </summary>
		[Fact]
		public void ASequencerStartedWithoutPatternsUpdates()
		{
			using (var battle = new Battle(start: false))
			{
				battle.World.SceneComponents.GetComponent<StageListComponent>().CurrentMusicId = null;
				battle.Manager.Restart();
				Assert.Empty(battle.Sequencer.BeatPatterns);
				battle.Sequencer.StartSequencer();
				battle.Sequencer.OnUpdate();
			}
		}

		/// <summary>
		/// A load given a song of its own (the debug battle's override, which StartSequencer then
		/// plays) reads that song's chart, not that of the stage's current song (made unreadable
		/// here).
		/// </summary>
		[Fact]
		public void ALoadGivenASongReadsThatSongsChart()
		{
			using (var battle = new Battle(start: false))
			{
				var stages = battle.World.SceneComponents.GetComponent<StageListComponent>();
				stages.CurrentMusicId = "Song2";
				stages.GetMusicData("Song2").MidiPath = "Music/None.mid";
				battle.Sequencer.Load(new[] { battle.Human, battle.Bot }.ToDictionary(x => x.Id), "Song1");
				Assert.Equal(9, battle.Actions(battle.Human).Count);
			}
		}

		/// <summary>
		/// At the first switch the incoming dancer's switch-in plays once the camera has travelled
		/// to it, not already while the camera travels.
		/// </summary>
		[Fact]
		public void TheSwitchInPlaysOnceTheCameraHasTravelled()
		{
			using (var battle = new Battle())
			{
				var camera = battle.World.EnumerateActiveComponents<TravelingCameraComponent>().First();
				AnimatorComponent animator = null;
				bool SwitchOn() => animator.GetBoolValue(animator.GetVariableIndex("SwitchOn"));
				bool? duringTravel = null;
				battle.World.LevelComponents.GetComponent<GameplayFlowComponent>().OnSwitchStarted += (s, e) =>
				{
					GameplayCharacterAnimatorComponent dancer = new[] { battle.Human, battle.Bot }.Single(x => x.Id == e.PlayerId).CharacterComponent.Animator;
					animator = dancer.GameObject.GetChildByName(dancer.bdaeObjectName, true).GetComponent<AnimatorComponent>();
					duringTravel = ((FlowEventSwitchArgs)e).SwitchIn ? SwitchOn() : (bool?)null;
				};
				battle.RunUntil(() => duringTravel != null, "the switch-in");
				Assert.True(camera.IsPlaying);
				Assert.False(duringTravel);
				battle.RunUntil(() => !camera.IsPlaying, "the camera");
				Assert.True(SwitchOn());
			}
		}

		/// <summary>
		/// Stamina first: ahead on score after its first tap, the player, down to one miss of
		/// stamina, misses the hold and loses to the bot.
		/// </summary>
		[Fact]
		public void AtStaminaZeroThePlayerWithoutStaminaLoses()
		{
			using (var battle = new Battle())
			{
				List<BeatAction> actions = battle.Actions(battle.Human);
				battle.RunUntilTime(actions[0]);
				battle.Controls.Press(actions[0], 1, Cue);
				battle.Controls.Release(actions[0], Cue);
				battle.Human.Stamina = 10;
				battle.RunUntil(() => battle.End != null, "the end");
				Assert.True(battle.Scoring.GetScore(battle.Human.Id) > battle.Scoring.GetScore(battle.Bot.Id));
				Assert.Same(battle.Bot, battle.End.Winner);
				Assert.Equal(0, battle.Human.Stamina);
			}
		}

		/// <summary>
		/// The whole song: the player taps, holds and swipes every beat on time, the bot plays its
		/// turn (Stage1's Easy row: good or great), the last pattern ends the battle, the higher
		/// score wins and the stage's WinTrophies go to the player's profile.
		/// </summary>
		[Fact]
		public void AtTheLastPatternTheHigherScoreWinsAndTheTrophiesGoToTheProfile()
		{
			using (var battle = new Battle())
			{
				int trophies = battle.Profile.Trophies;
				foreach (BeatAction action in battle.Actions(battle.Human).Where((x, i) => i / 3 != 1))
				{
					battle.RunUntilTime(action);
					battle.Controls.Press(action, 1, Cue);
					if (action is BeatSwipe swipe)
					{
						battle.Controls.Move(swipe, Cue);
						battle.Controls.Move(swipe, Cue + swipe.targetAngleVector * 100);
					}
					battle.RunUntil(() => battle.Ended.Any(x => x.Action == action), action.Type.ToString());
					battle.Controls.Release(action, Cue);
				}
				battle.RunUntil(() => battle.End != null, "the end");
				Assert.Equal(3, battle.Ended.Count(x => x.Action.PlayerId == battle.Bot.Id));
				Assert.True(battle.Scoring.GetScore(battle.Human.Id) > battle.Scoring.GetScore(battle.Bot.Id));
				Assert.Same(battle.Human, battle.End.Winner);
				Assert.Equal(trophies + 30, battle.Profile.Trophies);
			}
		}

		/// <summary>
		/// Equal scores are a draw: no winner, and the end of the battle (scoring, profile) goes
		/// through without one.
		/// </summary>
		[Fact]
		public void EqualScoresAreADraw()
		{
			using (var battle = new Battle())
			{
				battle.Manager.VerbDraw();
				battle.RunUntil(() => battle.End != null, "the end");
				Assert.True(battle.End.IsDraw);
			}
		}

		/// <summary>
		/// The presses the bot's AI has planned for the bot's actions, graded as the game grades
		/// a press at that time (a press after the fail time misses).
		/// </summary>
		private static List<BeatActionResult.ResultType> Plan(Battle battle)
		{
			GameplayBotAIComponent ai = battle.Bot.CharacterComponent.AIComponent;
			foreach (BeatAction action in battle.Actions(battle.Bot).Take(3))
			{
				ai.RegisterActionToExecute(action);
			}
			var planned = (List<GameplayBotAIComponent.ActionTimeInfo>)typeof(GameplayBotAIComponent).GetField("actionsToDo", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ai);
			Assert.Equal(3, planned.Count);
			return planned.Select(x => x.Time > x.Action.FailTime ? BeatActionResult.ResultType.MISS : x.Action.GetBestResult(x.Time).Type).ToList();
		}

		private static void AddTurn(Player player, params BeatActionResult.ResultType[] results)
		{
			foreach (var result in results)
			{
				player.AddResult(new BeatActionResult(result), BeatAction.BeatType.HIT);
			}
		}

		/// <summary>
		/// Random full: each press falls between the action's activate time and its beat.
		/// </summary>
		[Fact]
		public void TheFullRandomBotPressesBetweenActivationAndTheBeat()
		{
			using (var battle = new Battle(start: false))
			{
				battle.Bot.CharacterComponent.SwitchAI(BOT_AI_TYPE.RANDOM_FULL);
				GameplayBotAIComponent ai = battle.Bot.CharacterComponent.AIComponent;
				Assert.IsType<GameplayRandomBotAIComponent>(ai);
				Assert.All(Plan(battle), x => Assert.Contains(x, new[] { BeatActionResult.ResultType.GOOD, BeatActionResult.ResultType.GREAT, BeatActionResult.ResultType.PERFECT }));
				var planned = (List<GameplayBotAIComponent.ActionTimeInfo>)typeof(GameplayBotAIComponent).GetField("actionsToDo", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ai);
				Assert.All(planned, x => Assert.InRange(x.Time.Milliseconds, x.Action.ActivateTime.Milliseconds, x.Action.Time.Milliseconds));
			}
		}

		/// <summary>
		/// On a stage that names no random bot row, the bot, whose dancer template has no AI of its
		/// own, plays fully at random.
		/// </summary>
		[Fact]
		public void ABotWithoutAnAIPlaysFullyAtRandom()
		{
			using (var battle = new Battle(start: false, stage: x => x.RandomBotId = null))
			{
				Assert.Equal(BOT_AI_TYPE.RANDOM_FULL, battle.Bot.CharacterComponent.AIComponent.BotType);
			}
		}

		/// <summary>
		/// Random per stage: Stage1 names the Easy row of RandomBot_Chances_PerDifficulty, whose
		/// only weights are on good and great.
		/// </summary>
		[Fact]
		public void ThePerStageBotPlansFromItsStagesWeights()
		{
			using (var battle = new Battle(start: false))
			{
				Assert.Equal(BOT_AI_TYPE.RANDOM_PER_STAGE, battle.Bot.CharacterComponent.AIComponent.BotType);
				Assert.All(Plan(battle), x => Assert.Contains(x, new[] { BeatActionResult.ResultType.GOOD, BeatActionResult.ResultType.GREAT }));
			}
		}

		/// <summary>
		/// Random per turn: at its first turn, with no turn of the player's to go by, it plays fully
		/// at random; switched in after a turn of 300 of 400 (75 %), it plays the row of the highest
		/// threshold reached (RandomBot_Chances_PerTurn: 0, 50, 80), Mid: good only.
		/// </summary>
		[Fact]
		public void ThePerTurnBotPlansByTheOpponentsScoreShare()
		{
			using (var battle = new Battle(start: false))
			{
				battle.Bot.CharacterComponent.SwitchAI(BOT_AI_TYPE.RANDOM_PER_TURN);
				battle.RunUntil(() => battle.Bot.CharacterComponent.AIComponent.BotType == BOT_AI_TYPE.RANDOM_PER_TURN, "the AI's start");
				AddTurn(battle.Human, BeatActionResult.ResultType.PERFECT, BeatActionResult.ResultType.PERFECT, BeatActionResult.ResultType.GREAT, BeatActionResult.ResultType.BAD);
				battle.Manager.OnCharacterSwitched(battle.Manager, new CharacterSwitchEventArgs(battle.Bot, battle.Human, 1, 1));
				Assert.All(Plan(battle), x => Assert.Equal(BeatActionResult.ResultType.GOOD, x));
			}
		}

		/// <summary>
		/// Mirror: at its first turn, with no turn of the player's to copy, it hands over to per
		/// turn; switched in after three perfects (300, the player's score) it replays them with
		/// one downgraded (MirrorPointsDiffRangePerTurn 1..1) without getting level with the
		/// player; after a turn at or under MirrorSwitchToRandomBot's 50 % it hands over again.
		/// </summary>
		[Fact]
		public void TheMirrorBotCopiesDowngradesAndSwitchesToPerTurn()
		{
			using (var battle = new Battle(start: false))
			{
				GameplayCharacterComponent bot = battle.Bot.CharacterComponent;
				bot.SwitchAI(BOT_AI_TYPE.MIRROR);
				battle.Manager.OnCharacterSwitched(battle.Manager, new CharacterSwitchEventArgs(battle.Bot, battle.Human, 1, 1));
				Assert.IsType<GameplayRandomTurnBotAIComponent>(bot.AIComponent);

				bot.SwitchAI(BOT_AI_TYPE.MIRROR);
				AddTurn(battle.Human, BeatActionResult.ResultType.PERFECT, BeatActionResult.ResultType.PERFECT, BeatActionResult.ResultType.PERFECT);
				battle.Scoring.AddScore(battle.Human.Id, 300);
				battle.Manager.OnCharacterSwitched(battle.Manager, new CharacterSwitchEventArgs(battle.Bot, battle.Human, 1, 1));
				Assert.Equal(new[] { BeatActionResult.ResultType.GREAT, BeatActionResult.ResultType.PERFECT, BeatActionResult.ResultType.PERFECT }, Plan(battle).OrderBy(x => x));

				battle.Human.CurrentTurn = 1;
				AddTurn(battle.Human, BeatActionResult.ResultType.BAD, BeatActionResult.ResultType.BAD, BeatActionResult.ResultType.BAD);
				battle.Manager.OnCharacterSwitched(battle.Manager, new CharacterSwitchEventArgs(battle.Bot, battle.Human, 2, 0));
				Assert.IsType<GameplayRandomTurnBotAIComponent>(bot.AIComponent);
			}
		}

		/// <summary>
		/// The hint of a beat type shows until the player's TutoSuccessCountsToDisable successes
		/// and shows again after TutoMissCountsToEnable misses; the bot's results do not count.
		/// </summary>
		[Fact]
		public void TheTutorialHintHidesAfterSuccessesAndShowsAfterMisses()
		{
			using (var battle = new Battle(start: false))
			{
				TutoComponent tuto = battle.World.LevelComponents.GetComponent<TutoComponent>();
				GameplaySettingsComponent settings = battle.Manager.GameplaySettings;
				BeatAction tap = battle.Actions(battle.Human)[0];
				BeatAction botTap = battle.Actions(battle.Bot)[0];
				botTap.User = UserType.BOT;
				var ended = (EventHandler<BeatActionGameplayEventArgs>)typeof(GameplayManagerComponent).GetField("OnBeatActionEnded", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(battle.Manager);
				void End(BeatAction action, BeatActionResult.ResultType result, int count)
				{
					for (int i = 0; i < count; i++)
					{
						ended(battle.Manager, new BeatActionGameplayEventArgs(new BeatActionEventArgs(action.Pattern, action, new BeatActionResult(result)), battle.Human));
					}
				}

				Assert.False(tuto.ShouldShowHint(botTap));
				End(tap, BeatActionResult.ResultType.PERFECT, settings.TutoSuccessCountsToDisable - 1);
				End(botTap, BeatActionResult.ResultType.PERFECT, settings.TutoSuccessCountsToDisable);
				Assert.True(tuto.ShouldShowHint(tap));
				End(tap, BeatActionResult.ResultType.GOOD, 1);
				Assert.False(tuto.ShouldShowHint(tap));
				End(tap, BeatActionResult.ResultType.MISS, settings.TutoMissCountsToEnable - 1);
				End(botTap, BeatActionResult.ResultType.MISS, settings.TutoMissCountsToEnable);
				Assert.False(tuto.ShouldShowHint(tap));
				End(tap, BeatActionResult.ResultType.BAD, 1);
				Assert.True(tuto.ShouldShowHint(tap));
			}
		}
	}

	internal class FloatComparer : IEqualityComparer<float>
	{
		private readonly float tolerance;

		public FloatComparer(float tolerance)
		{
			this.tolerance = tolerance;
		}

		public bool Equals(float x, float y) => System.Math.Abs(x - y) <= tolerance;

		public int GetHashCode(float obj) => 0;
	}
}
