/*
 * Boots the engine standalone on test levels from tests/Data/Render layered over the game's data,
 * and checks one rendering or animation component per test. Each test finds its component by type,
 * moves time forward with the native stub's RunFrames, and compares positions within 1e-4. Every
 * test calls GameApplication.Destroy in finally, and the shared xUnit collection keeps these tests
 * from running in parallel with the other GameApplication tests. DeferredProbeComponent is added
 * to a running level to render a frame through a deferred renderer that has no effects.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Game;
using Ixtarex.Engine;
using Ixtarex.Util;
using Xunit;

namespace Tests
{
	/// <summary>
	/// A deferred renderer that handles gamma itself, so a frame without effects has no other
	/// post-process.
	/// </summary>
	internal class DeferredProbeComponent : Component, IDeferredRenderer, IGammaHandler
	{
		/// <summary>
		/// A single RGBA8 target.
		/// </summary>
		public PixelFormat[] Formats => new[] { PixelFormat.RGBA8 };

		/// <summary>
		/// A pass-through compositor, created once per component by the property initializer.
		/// </summary>
		public IPostProcess Compositor { get; } = new PassThroughPostProcess();

		public SourceColorSpace SourceColorSpace { get; set; }
	}

	/// <summary>
	/// Rendering and animation components on the native stand-in, in the levels of
	/// tests/Data/Render (with the game's data behind them).
	/// </summary>
	[Collection("GameApplication")]
	public class RenderTests
	{
		private static string RenderData => Path.Combine(EngineTests.RepoRoot, "tests", "Data", "Render");

		/// <summary>
		/// Starts the level with the game's assembly loaded (its components are found among the
		/// loaded assemblies).
		/// </summary>
		private static World Start(string level)
		{
			// Reading a type from the game assembly makes the runtime load that assembly before
			// MainLoop reads the level.
			_ = typeof(FPSLimiter).Assembly;
			// Data folders are joined with ';', with the test render data listed before the game
			// data.
			string dataPaths = RenderData + ";" + Path.Combine(EngineTests.RepoRoot, "Game", "Data");
			return MainLoop.Start(MainLoop.ModeType.Standalone, new[] { Path.Combine(EngineTests.RepoRoot, "Game"), "-DataPaths=" + dataPaths, "-Level=" + level }, false).World;
		}

		private static T Find<T>(World world) where T : class
		{
			// Single throws if the level holds none or more than one component of that type, so
			// each level used here must hold exactly one.
			return world.Root.AllComponents.OfType<T>().Single();
		}

		[Fact]
		public void TravelingCameraBecomesMainAndTravelsToItsLastKeyframe()
		{
			World world = Start("Levels/Traveling.level");
			try
			{
				TravelingCameraComponent camera = Find<TravelingCameraComponent>(world);
				TravelingCameraComponent.TravelingStoppedArgs stopped = null;
				camera.TravelingStopped += (sender, e) => stopped = e;
				camera.RestartTraveling();
				EngineTests.NativeStub_RunFrames(0, 0.5);
				Assert.Same(camera, world.MainCamera);
				Assert.True(stopped.HasReachedEnd);
				Assert.True((camera.Keyframes.Last().GameObject.WorldPosition - camera.GameObject.WorldPosition).Length < 1e-4f);
				// FOV in degrees, compared to three decimal places.
				Assert.Equal(50, camera.FOV.Degrees, 3);
			}
			finally
			{
				GameApplication.Destroy();
			}
		}

		[Fact]
		public void TravelingCameraWithOneKeyframeRestartsOnItWithoutTravelling()
		{
			World world = Start("Levels/Traveling.level");
			try
			{
				TravelingCameraComponent camera = Find<TravelingCameraComponent>(world);
				// Removes the two keyframes after the first, so the list must hold at least three.
				// With one keyframe left, the camera is expected to sit on it and to have stopped
				// playing.
				camera.Keyframes.RemoveRange(1, 2);
				camera.RestartTraveling();
				EngineTests.NativeStub_RunFrames(0, 0.1);
				Assert.False(camera.IsPlaying);
				Assert.True((camera.Keyframes[0].GameObject.WorldPosition - camera.GameObject.WorldPosition).Length < 1e-4f);
			}
			finally
			{
				GameApplication.Destroy();
			}
		}

		[Fact]
		public void AnimatorEndEventsOfIntroAndMoveReachTheProxy()
		{
			World world = Start("Levels/Dancer.level");
			try
			{
				GameplayCharacterAnimatorComponent dancer = Find<GameplayCharacterAnimatorComponent>(world);
				// Counts the proxy's end events; each one must fire exactly once after its own
				// clip.
				int introEnds = 0, moves = 0;
				dancer.Proxy.OnIntroEndEvent += (sender, e) => introEnds++;
				dancer.Proxy.Move1Event += (sender, e) => moves++;
				dancer.PlayIntro();
				EngineTests.NativeStub_RunFrames(0, 1.2);
				Assert.Equal(1, introEnds);
				dancer.PlayMove(1);
				EngineTests.NativeStub_RunFrames(0, 1.2);
				Assert.Equal(1, moves);
			}
			finally
			{
				GameApplication.Destroy();
			}
		}

		[Fact]
		public void VfxAnimatorPlaysItsStartClipThenItsLoop()
		{
			World world = Start("Levels/Vfx.level");
			try
			{
				VfxAnimatorComponent vfx = Find<VfxAnimatorComponent>(world);
				// After the first frame the start clip plays; after more time the component must
				// have moved on to its loop clip.
				EngineTests.NativeStub_RunFrames(1, 0);
				Assert.Equal(VfxAnimatorComponent.State.Start, vfx.CurrentState);
				Assert.Equal(vfx.Animator.GetClipIndex("start"), vfx.Animator.CurrentClip);
				EngineTests.NativeStub_RunFrames(0, 1.2);
				Assert.Equal(VfxAnimatorComponent.State.Loop, vfx.CurrentState);
				Assert.Equal(vfx.Animator.GetClipIndex("loop"), vfx.Animator.CurrentClip);
			}
			finally
			{
				GameApplication.Destroy();
			}
		}

		[Fact]
		public void LightManagerWithFewerSlotsThanTheDefaultRendersFrames()
		{
			Start("Levels/Lights.level");
			try
			{
				// RunFrames returns the number of frames it ran, and all three must render with
				// this level's light setup.
				Assert.Equal(3, EngineTests.NativeStub_RunFrames(3, 0));
			}
			finally
			{
				GameApplication.Destroy();
			}
		}

		[Fact]
		public void DeferredRendererWithoutEffectsRendersItsFirstFrame()
		{
			World world = Start("Levels/Lights.level");
			try
			{
				// The probe is added after the level has started; one update with zero time and a
				// full render must then finish without throwing.
				world.LevelComponents.AddComponent<DeferredProbeComponent>();
				world.Update(0);
				world.Render(RenderFilter.All, true);
			}
			finally
			{
				GameApplication.Destroy();
			}
		}

		[Fact]
		public void SpriteUnderATurnedObjectTurnsBackToItsWorldRotation()
		{
			World world = Start("Levels/Sprite.level");
			try
			{
				SpriteComponent sprite = Find<SpriteComponent>(world);
				EngineTests.NativeStub_RunFrames(1, 0);
				// After one frame with camera facing on, turning it off must bring the sprite's
				// front back into line with its parent's front.
				sprite.FaceCamera = false;
				Assert.True((sprite.GameObject.Front - sprite.GameObject.Parent.Front).Length < 1e-4f);
			}
			finally
			{
				GameApplication.Destroy();
			}
		}

		[Fact]
		public void SpriteGivenItsMaterialBeforeCreationHasItsQuad()
		{
			World world = Start("Levels/Sprite.level");
			try
			{
				// A second tree built from the same level file, not yet in the world, so its
				// material can be set before the sprite is created.
				GameObject tree = GameApplication.Instance.GetSystem<TemplateSystem>().CreateGameObject(TemplateSystem.LoadTemplate("Levels/Sprite.level"), world);
				SpriteComponent sprite = tree.AllComponents.OfType<SpriteComponent>().Single();
				((Ixtarex.Aspects.IFastAccess)sprite).SetFastValue(13, 0, Material.FromFile("Shaders/Engine/Sprite.bdae", ""));
				// Adding the tree creates the sprite, which must come out with one part built from
				// the material set beforehand.
				world.LevelComponents.AddGameObject(tree);
				Assert.Equal(1, sprite.PartCount);
			}
			finally
			{
				GameApplication.Destroy();
			}
		}

		[Fact]
		public void PerformanceProfileCapsTheFrameRateAndTurnsTheEffectsOff()
		{
			World world = Start("Levels/Performance.level");
			try
			{
				Assert.True(Find<VFXPerformancesProfile>(world).GameObject.Enabled);
				// The low profile plus the MENU state caps the frame rate at 20, and after the
				// level reloads the VFX object starts disabled.
				DanceOffPerformanceProfile.Force_LOW_Profile();
				FPSLimiter.SetMaxFramerateLimit(null, EventArgs.Empty, StateGame.MENU);
				Assert.Equal(20, GameApplication.Instance.FramerateLimit);
				world.LoadLevelFromFile("Levels/Performance.level");
				Assert.False(Find<VFXPerformancesProfile>(world).GameObject.Enabled);
			}
			finally
			{
				// Puts the default profile back before teardown; afterwards GlobalEnabled must
				// read true.
				DanceOffPerformanceProfile.Force_DEFAULT_Profile();
				GameApplication.Destroy();
			}
			Assert.True(VFXPerformancesProfile.GlobalEnabled);
		}

		[Fact]
		public void ExportInstancesVerbWritesOneLinePerInstance()
		{
			// The export writes a .gmap next to the level file, so the level is copied into a
			// temporary folder, which is deleted after teardown.
			string folder = Directory.CreateTempSubdirectory().FullName;
			string level = Path.Combine(folder, "Export.level");
			File.Copy(Path.Combine(RenderData, "Levels", "Export.level"), level);
			World world = Start(level);
			try
			{
				// The component and its verb are found by type name and by verb name through
				// reflection.
				Component export = world.Root.AllComponents.Single(x => x.GetType().Name == "ExportInstancesComponent");
				MethodInfo verb = export.GetType().GetMethods().Single(x => x.GetCustomAttribute<VerbAttribute>()?.Name == "Export Instances");
				verb.Invoke(export, null);
				// Splits the file into non-empty lines and each line on '|'. Field 1 holds a model
				// path or "null", and field 5 holds the name: crates come first, then the groups
				// Props and Group.
				string[][] records = File.ReadAllText(Path.ChangeExtension(level, ".gmap")).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Split('|')).ToArray();
				Assert.Equal(new[] { "Crate A", "Crate B", "Crate C" }, records.Where(x => x[1] != "null").Select(x => x[5]));
				Assert.All(records.Where(x => x[1] != "null"), x => Assert.Equal("Objects/Crate.max", x[1]));
				Assert.Equal(new[] { "Props", "Group" }, records.Where(x => x[1] == "null").Select(x => x[5]));
			}
			finally
			{
				GameApplication.Destroy();
				Directory.Delete(folder, true);
			}
		}
	}
}
