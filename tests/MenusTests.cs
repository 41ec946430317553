using System.IO;
using System.Runtime.InteropServices;
using Ixtarex.Engine;
using UserInterface.Menus.Debug;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The menus screens through the real roots on the shipped levels (001_Game/Data).
	/// </summary>
	[Collection("GameApplication")]
	public class MenusTests
	{
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int NativeStub_RunFrames(int maxFrames, double maxSeconds);

		private static GameApplication Boot()
		{
			GameApplication application = MainLoop.Start(MainLoop.ModeType.Standalone, new[] { Path.Combine(EngineTests.RepoRoot, "001_Game") }, false);
			NativeStub_RunFrames(1, 0);
			return application;
		}

		[Fact]
		public void DebugScenesEntryLoadsItsScene()
		{
			GameApplication application = Boot();
			try
			{
				ScenesList.LoadScene_GymBase();
				Assert.Equal("Scenes/Gyms/GymBase.level", application.World.CurrentLevelPath);
			}
			finally
			{
				GameApplication.Destroy();
			}
		}
	}
}
