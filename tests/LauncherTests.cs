using System;
using System.Collections.Generic;
using System.IO;
using Game.Analytics;
using Ixtarex.Engine;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Starts the program as stubs/AndroidHost does: the OS stand-in creates XamarinMainActivity and
	/// calls OnCreate, whose phantomArgs point the data path at 001_Game/Data.
	/// </summary>
	[Collection("GameApplication")]
	public class LauncherTests
	{
		private static string DataPath => Path.Combine(EngineTests.RepoRoot, "001_Game", "Data");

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
