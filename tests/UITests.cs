/*
 * Starts UI test levels from tests/Data/UI through MainLoop, adds controls to the stage of the
 * level's SWFComponent, and drives them with stub touches and frames. Tests cover touch routing,
 * list item indices, tweens, a root built from a layout file, the resizing of a beat accuracy
 * range, and a menu stack. Each test runs its first frame at start and ends with
 * GameApplication.Destroy.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Plugin;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Data.List;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using UserInterface.Controls.Beat.Parts;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Shares the GameApplication collection, so these tests never run in parallel with the other
	/// tests that start the application.
	/// </summary>
	[Collection("GameApplication")]
	public class UITests
	{
		/// <summary>
		/// Starts a level of tests/Data/UI (also a data folder) through MainLoop and runs its first frame.
		/// </summary>
		private static SWFComponent StartStage(string levelName = "Stage.level")
		{
			string data = Path.Combine(EngineTests.RepoRoot, "tests", "Data", "UI");
			// Unlike the render tests, the game data comes before the UI test data here, and the
			// level is given by its full path.
			string dataPaths = "-DataPaths=" + Path.Combine(EngineTests.RepoRoot, "Game", "Data") + ";" + data;
			GameApplication application = MainLoop.Start(MainLoop.ModeType.Standalone, new[] { Path.Combine(EngineTests.RepoRoot, "Game"), dataPaths, "-Level=" + Path.Combine(data, levelName) }, false);
			EngineTests.NativeStub_RunFrames(1, 0);
			// Returns the SWF component on the level's components after the first frame has run.
			return application.World.LevelComponents.GetComponent<SWFComponent>();
		}

		/// <summary>
		/// A button taking touches over (0, 0, 100, 50) of its own space, at y 200 (below the debug
		/// build's DEBUG button in the top-left corner); it records what reaches it.
		/// </summary>
		private static Button AddTarget(SWFComponent swf, float x, string name, List<string> calls)
		{
			Button button = new Button { Name = name, X = x, Y = 200, HitRect = new Rectangle(0, 0, 100, 50) };
			// The begin log holds local and stage positions: with the button at x 10, y 200, a
			// touch at stage 50,230 gives local 40,30.
			button.TouchBegin += (s, e) => calls.Add(name + " " + e.Type + " " + e.LocalPos.X + "," + e.LocalPos.Y + " " + e.StagePos.X + "," + e.StagePos.Y);
			button.TouchTap += (s, e) => calls.Add(name + " " + e.Type);
			button.TouchEnd += (s, e) => calls.Add(name + " " + e.Type);
			swf.Stage.AddChild(button);
			return button;
		}

		private static void Tap(float x, float y)
		{
			// Queues a phase 0 and a phase 2 touch at the same point, then one frame delivers
			// both, which the button sees as BEGIN, TAP and END.
			EngineTests.NativeStub_Touch(0, x, y);
			EngineTests.NativeStub_Touch(2, x, y);
			EngineTests.NativeStub_RunFrames(1, 0);
		}

		[Fact]
		public void TouchReachesTheObjectUnderItAndBesideItOnlyTheStage()
		{
			SWFComponent swf = StartStage();
			try
			{
				List<string> calls = new List<string>();
				Button left = AddTarget(swf, 10, "left", calls);
				AddTarget(swf, 200, "right", calls);
				// The stage's capture handler runs before the button's handlers, and its target is
				// the object under the touch.
				swf.Stage.CaptureTouchBegin += (s, e) => calls.Add("stage capture " + (e.Target == left));
				// The end also reaches the stage afterwards, with the button still as its target,
				// so the log shows False.
				swf.Stage.TouchEnd += (s, e) => calls.Add("stage end " + (e.Target == swf.Stage));

				Tap(50, 230);
				Assert.Equal(new[] { "stage capture True", "left BEGIN 40,30 50,230", "left TAP", "left END", "stage end False" }, calls);

				calls.Clear();
				// A touch away from both buttons targets only the stage.
				Tap(500, 500);
				Assert.Equal(new[] { "stage capture False", "stage end True" }, calls);

				calls.Clear();
				// With MouseEnabled off, the same point is treated like empty space and only the
				// stage sees it.
				left.MouseEnabled = false;
				Tap(50, 230);
				Assert.Equal(new[] { "stage capture False", "stage end True" }, calls);
			}
			finally
			{
				GameApplication.Destroy();
			}
		}

		[Fact]
		public void ListItemKeepsItsDataIndexWhenAnEarlierEntryGetsNoItem()
		{
			StartStage();
			try
			{
				ListView list = new ListView();
				// Only strings get a Button, so the int entry gets no item: two items for three
				// entries, and the item for "c" keeps data index 2.
				list.BindItemTypeToDataType<Button>(typeof(string));
				List<DisplayObject> items = new List<DisplayObject>();
				list.ItemData += (s, e) => items.Add(e.DisplayItem);
				list.DataSource = new DataListSource<object>(new object[] { "a", 1, "c" });
				Assert.Equal(2, items.Count);
				Assert.Equal(2, list.GetItemIndex(items[1]));
			}
			finally
			{
				GameApplication.Destroy();
			}
		}

		[Fact]
		public void TweenMovesAPropertyToItsEndOverFramesAndCompletesOnce()
		{
			SWFComponent swf = StartStage();
			try
			{
				Sprite sprite = new Sprite();
				swf.Stage.AddChild(sprite);
				int completed = 0;
				Tween tween = Tween.To(sprite, 500f, new { x = 50f });
				tween.Complete += (sender) => completed++;
				Assert.Equal(0f, sprite.X);

				List<float> values = new List<float>();
				// The 100000-frame limit makes a tween that never ends fail the test rather than
				// hang it.
				for (int frame = 0; frame < 100000 && tween.IsRunning(); frame++)
				{
					EngineTests.NativeStub_RunFrames(1, 0);
					values.Add(sprite.X);
				}

				Assert.Contains(values, x => x > 0 && x < 50);
				// The values must never decrease, reach 50 exactly, and raise Complete only once.
				Assert.Equal(values.OrderBy(x => x), values);
				Assert.Equal(50f, sprite.X);
				Assert.Equal(1, completed);
				Assert.False(tween.IsRunning());
			}
			finally
			{
				GameApplication.Destroy();
			}
		}

		[Fact]
		public void KilledTweenJumpsToItsEndAndAutoAlphaHidesAtZero()
		{
			StartStage();
			try
			{
				// Activating the plugin lets tweens take AutoAlpha, which sets Alpha and hides the
				// sprite at zero.
				AutoAlphaPlugin.Activate();
				Sprite sprite = new Sprite();
				Tween tween = Tween.To(sprite, 10000f, new { AutoAlpha = 0f, y = 20f });
				// Killing with complete set jumps to the end values at once, despite the long
				// duration.
				tween.Kill(true);
				Assert.Equal(20f, sprite.Y);
				Assert.Equal(0f, sprite.Alpha);
				Assert.False(sprite.Visible);

				// A paused tween killed with complete jumps to its end as well.
				Tween paused = Tween.To(sprite, 10000f, new { y = 40f });
				paused.Pause();
				paused.Kill(true);
				Assert.Equal(40f, sprite.Y);
			}
			finally
			{
				GameApplication.Destroy();
			}
		}

		[Fact]
		public void RootIsBuiltFromTheUiLayoutTheComponentNamesAndTakesTouches()
		{
			SWFComponent swf = StartStage("RootFromFile.level");
			try
			{
				Assert.IsType<Sprite>(swf.Root);
				Assert.Same(swf.Stage, swf.Root.Parent);
				Button ok = Assert.IsType<Button>(swf.Root.GetChildByName("OkButton"));
				int taps = 0;
				ok.TouchTap += (s, e) => taps++;

				// The layout places OkButton under stage point 50,230, so this tap counts once.
				Tap(50, 230);
				Assert.Equal(1, taps);
			}
			finally
			{
				GameApplication.Destroy();
			}
		}

		[Fact]
		public void AccuracyRangeResizedToFitKeepsItsInnerRing()
		{
			SWFComponent swf = StartStage();
			try
			{
				SwipeAccuracyRange range = new SwipeAccuracyRange();
				swf.Stage.AddChild(range);
				// The asserts fix the result: at width 256 the outer ratio reads 0.25 while the
				// inner ratio set before stays 0.3, and a zero height leaves it unchanged as well.
				range.InnerRatio = 0.3f;
				range.Width = 256;
				Assert.Equal(0.25f, range.OuterRatio);
				Assert.Equal(0.3f, range.InnerRatio);
				range.Height = 0;
				Assert.Equal(0.3f, range.InnerRatio);
			}
			finally
			{
				GameApplication.Destroy();
			}
		}

		private class FirstMenu : Menu
		{
		}

		private class SecondMenu : Menu
		{
			/// <summary>
			/// Records the stack's callbacks in the order they arrive.
			/// </summary>
			public readonly List<string> Calls = new List<string>();

			public override void OnPush(ViewsStackActionArgs<Menu> actionArgs, params object[] args) => Calls.Add("push " + args.Length);

			public override void OnFocusIn(ViewsStackActionArgs<Menu> actionArgs) => Calls.Add("in");

			public override void OnFocusOut(ViewsStackActionArgs<Menu> actionArgs) => Calls.Add("out");

			public override void OnPop(ViewsStackActionArgs<Menu> actionArgs) => Calls.Add("pop");
		}

		[Fact]
		public void MenuStackShowsTheTopMenuInItsContainerAndTellsEachStep()
		{
			SWFComponent swf = StartStage();
			try
			{
				// Menus pushed without a container are added to the stage.
				MenuStack stack = new MenuStack { DefaultContainer = swf.Stage };
				List<string> events = new List<string>();
				stack.StackChanged += (sender, e) => events.Add(e.Event + " " + e.Menu.GetType().Name);

				Menu first = stack.Push(typeof(FirstMenu));
				// Pushing a type that is already on the stack returns the same menu without adding
				// a second entry or another event.
				Assert.Same(first, stack.Push(typeof(FirstMenu)));
				// The extra argument reaches OnPush as the args array, which logs push 1.
				SecondMenu second = (SecondMenu)stack.Push(typeof(SecondMenu), 7);
				Assert.Equal(2, stack.Count);
				Assert.Same(swf.Stage, second.Parent);

				// Switching to the lower menu pops the second one: it gets focus out and pop,
				// leaves the stage, and only a Pop event follows.
				stack.Switch(typeof(FirstMenu));
				Assert.Same(first, stack.Top);
				Assert.Null(second.Parent);
				Assert.Equal(new[] { "push 1", "in", "out", "pop" }, second.Calls);
				Assert.Equal(new[] { "Push FirstMenu", "Push SecondMenu", "Pop SecondMenu" }, events);
			}
			finally
			{
				GameApplication.Destroy();
			}
		}
	}
}
