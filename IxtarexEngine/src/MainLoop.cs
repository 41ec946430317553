using System;
using System.IO;
using System.Reflection;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
	/// <summary>
	/// The program's entry into the engine: it records how the engine is hosted, parses the
	/// command line and creates the GameApplication. The frames themselves are driven by the
	/// native frame loop, which calls back GameApplication's update function.
	/// </summary>
	public static class MainLoop
	{
		public enum ModeType
		{
			/// <summary>
			/// Not started yet.
			/// </summary>
			None,
			/// <summary>
			/// A desktop game executable.
			/// </summary>
			Standalone,
			/// <summary>
			/// The game inside a Xamarin Android activity; the activity's OS loop runs the frames.
			/// </summary>
			AndroidXa,
			/// <summary>
			/// The game inside an iOS application.
			/// </summary>
			iOS,
			/// <summary>
			/// The editor, with the engine drawing into its own windows.
			/// </summary>
			Editor,
			/// <summary>
			/// The editor, with a forms host owning the native output; frames run without drawing
			/// the world.
			/// </summary>
			FormsHostsNative
		}

		private static ModeType mode = ModeType.None;

		/// <summary>
		/// Full path of the running executable; the launchers put the folder two levels above it
		/// first in the arguments, as the game root.
		/// </summary>
		public static string Executable
		{
			get
			{
				string location = Assembly.GetEntryAssembly()?.Location;
				if (string.IsNullOrEmpty(location))
				{
					location = Environment.ProcessPath ?? Path.Combine(AppContext.BaseDirectory, "Game");
				}
				return location;
			}
		}

		public static ModeType GetMode()
		{
			return mode;
		}

		public static bool IsEditor => mode == ModeType.Editor || mode == ModeType.FormsHostsNative;

		public static bool IsStandalone => !IsEditor;

		public static GameApplication.Arguments Arguments { get; private set; }

		/// <summary>
		/// AutoMake watches the data files and reloads what changed; it is asked for on the command
		/// line.
		/// </summary>
		public static bool IsAutoMake()
		{
			return Arguments != null && Arguments.AutoMake;
		}

		/// <summary>
		/// Creates the application from the command line. args[0] is the game root (its Data
		/// folder is read unless -DataPaths names another); the rest are options "-Name=value",
		/// "-Flag" or more positional values. With runFrames the native frame loop is run here
		/// until the application quits; otherwise the host's loop runs the frames and this returns
		/// once the first level is loaded.
		/// </summary>
		public static GameApplication Start(ModeType modeType, string[] args, bool runFrames)
		{
			if (GameApplication.Instance != null)
			{
				throw new InvalidOperationException("The game application is already started.");
			}
			mode = modeType;
			Arguments = ApplicationArguments.Parse<GameApplication.Arguments>(args ?? new string[0]);
			GameApplication application;
			try
			{
				application = GameApplication.Create(Arguments);
			}
			catch (Exception)
			{
				// A start that fails half-way (a level that cannot be read, for one) leaves nothing
				// started: what the constructor built is destroyed before the error goes on.
				GameApplication.Destroy();
				mode = ModeType.None;
				throw;
			}
			if (runFrames)
			{
				MainLoop_Run();
				GameApplication.Destroy();
			}
			return application;
		}

		[System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static extern void MainLoop_Run();
	}
}
