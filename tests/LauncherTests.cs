using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Game.Analytics;
using Ixtarex.Engine;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Starts the program as stubs/AndroidHost does: the OS stand-in creates XamarinMainActivity and
	/// calls OnCreate, whose phantomArgs point the data path at Game/Data.
	/// </summary>
	[Collection("GameApplication")]
	public class LauncherTests
	{
		private static string DataPath => Path.Combine(EngineTests.RepoRoot, "Game", "Data");

		/// <summary>
		/// Runs the started program through the given steps, stops it and returns its console output.
		/// </summary>
		private static string RunProgram(Action steps)
		{
			StringWriter output = new StringWriter();
			TextWriter console = Console.Out;
			Console.SetOut(output);
			try
			{
				AndroidHost.Program.Launch("-DataPaths=" + DataPath, null);
				steps();
			}
			finally
			{
				GameApplication.Destroy();
				Console.SetOut(console);
			}
			return output.ToString();
		}

		[Fact]
		public void OnCreateStartsTheGameFromThePhantomArgsAndRunsFrames()
		{
			string log = RunProgram(() =>
			{
				Assert.Equal(MainLoop.ModeType.AndroidXa, MainLoop.GetMode());
				Assert.Equal(DataPath, GameApplication.Instance.DataPath);
				Assert.Equal("Levels/Start.level", GameApplication.Instance.World.CurrentLevelPath);
				Assert.Equal(3, AndroidHost.Program.RunFrames(3, 0, new List<AndroidHost.Program.Touch>()));
			});
			Assert.Contains("[AppsFlyer] tracking waits for the customer user id", log);
			Assert.Null(GameApplication.Instance);
		}

		/// <summary>
		/// The boot level's sound manager plays the menu music, and the main menu's PLAY its sound.
		/// </summary>
		[Fact]
		public void MenusPlayTheirMusicAndTheirButtonsSounds()
		{
			string log = RunProgram(() => AndroidHost.Program.RunFrames(12, 0, new List<AndroidHost.Program.Touch>
			{
				new AndroidHost.Program.Touch { Frame = 10, Phase = 0, X = 540, Y = 960 },
				new AndroidHost.Program.Touch { Frame = 11, Phase = 2, X = 540, Y = 960 }
			}));
			Assert.Matches(new Regex(@"^\[VSS\] actor \d+ action play_menu_music$", RegexOptions.Multiline), log);
			Assert.Matches(new Regex(@"^\[VSS\] actor \d+ action play_sfx_ui_play$", RegexOptions.Multiline), log);
		}

		[Fact]
		public void TrackedEventReachesFacebookWithoutUnsupportedParameters()
		{
			string log = RunProgram(() => GameTrackingComponent.TrackEvent("stageUnlocked", new Dictionary<string, object>
			{
				{ "stageID", "club" },
				{ "trophies", 40 },
				{ "unlockedAt", DateTime.UtcNow },
				{ "bonus", 1.5 }
			}));
			Assert.Contains("[Facebook] LogEvent stageUnlocked {stageID=club, trophies=40, bonus=1.5}", log);
		}
	}
}
