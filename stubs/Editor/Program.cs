// Stand-in for the engine's editor, a host program that is not here: only its part that runs the [Verb]
// commands on the components of a type. It opens a level desktop-style, as the game server's start in
// stubs/AndroidHost does: MainLoop.Start in Editor mode (the editor then loads the level itself), or in
// Standalone mode with --standalone, with the game's assemblies (GameAssemblies.txt). It runs the level's
// first frame (or --wait S seconds of frames), sets the properties named on its command line on every
// component of a type as the editor's inspector does ("Type.Property=value", the value as JSON or as plain
// text), runs each verb named ("Type:Verb", by its VerbAttribute name, else the method's name) on every
// component of that type in the level, runs frames (AndroidHost's frame loop, --frames N or --seconds S)
// and logs what it set and ran on which object, then the properties named without a value
// ("Type.Property") as the inspector shows them. An exception inside a frame ends the program.
//
//   dotnet run --project stubs/Editor -- [--standalone] [--wait S] [--frames N] [--seconds S]
//       -DataPaths=... -Level=... [Type.Property=value ...] [Type:Verb ...] [Type.Property ...]

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Ixtarex;
using Ixtarex.Engine;
using Ixtarex.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Touch = AndroidHost.Program.Touch;

namespace Editor
{
	public static class Program
	{
		private static readonly string[] Options = { "--wait", "--frames", "--seconds" };

		public static int Main(string[] args)
		{
			double wait = double.Parse(AndroidHost.Program.Option(args, "--wait") ?? "0", CultureInfo.InvariantCulture);
			int frames = int.Parse(AndroidHost.Program.Option(args, "--frames") ?? "0", CultureInfo.InvariantCulture);
			double seconds = double.Parse(AndroidHost.Program.Option(args, "--seconds") ?? "0", CultureInfo.InvariantCulture);
			List<string> commands = args.Where((x, i) => !x.StartsWith("-") && (i == 0 || !Options.Contains(args[i - 1]))).ToList();
			string root = Path.Combine(MainLoop.Executable, "..", "..");
			string[] engineArgs = new[] { root, "-GameAssembliesFile=GameAssemblies.txt" }.Concat(args.Where(x => x.StartsWith("-") && !x.StartsWith("--"))).ToArray();
			World world = MainLoop.Start(args.Contains("--standalone") ? MainLoop.ModeType.Standalone : MainLoop.ModeType.Editor, engineArgs, false).World;
			if (MainLoop.IsEditor)
			{
				world.LoadLevelFromFile(MainLoop.Arguments.Level);
			}
			Log.Info("Editor: opened " + world.CurrentLevelPath + " (" + MainLoop.GetMode() + ")");
			AndroidHost.Program.RunFrames(wait > 0 ? 0 : 1, wait, new List<Touch>());
			foreach (string command in commands.Where(x => x.Contains('=')))
			{
				string[] parts = command.Split('=', 2);
				foreach (Component component in Of(world, parts[0].Split('.')[0]))
				{
					PropertyInfo property = component.GetType().GetProperty(parts[0].Split('.')[1]);
					property.SetValue(component, property.PropertyType == typeof(string) ? parts[1] : Parse(parts[1]).ToObject(property.PropertyType));
					Log.Info("Editor: set " + command + " on " + component.GameObject.Path);
				}
			}
			foreach (string command in commands.Where(x => !x.Contains('=') && x.Contains(':')))
			{
				string[] parts = command.Split(':', 2);
				foreach (Component component in Of(world, parts[0]))
				{
					component.GetType().GetMethods().First(x => x.GetCustomAttribute<VerbAttribute>() is VerbAttribute verb && (verb.Name ?? x.Name) == parts[1]).Invoke(component, null);
					Log.Info("Editor: ran " + command + " on " + component.GameObject.Path);
				}
			}
			Log.Info("Editor: " + AndroidHost.Program.RunFrames(frames, seconds, new List<Touch>()) + " frames run");
			foreach (string command in commands.Where(x => !x.Contains('=') && !x.Contains(':')))
			{
				foreach (Component component in Of(world, command.Split('.')[0]))
				{
					Log.Info("Editor: " + component.GameObject.Path + " " + command + " = " + JsonConvert.SerializeObject(component.GetType().GetProperty(command.Split('.')[1]).GetValue(component)));
				}
			}
			GameApplication.Destroy();
			return 0;
		}

		/// <summary>
		/// The level's components whose type, or one of its base types, has the short name given.
		/// </summary>
		private static List<Component> Of(World world, string type)
		{
			List<Component> found = world.LevelComponents.AllComponents.Where(x => Is(x.GetType(), type)).ToList();
			if (found.Count == 0)
			{
				Log.Warning("Editor: no " + type + " in the level");
			}
			return found;
		}

		private static bool Is(Type type, string name)
		{
			return type != null && (type.Name == name || Is(type.BaseType, name));
		}

		private static JToken Parse(string text)
		{
			try
			{
				return JToken.Parse(text);
			}
			catch (JsonReaderException)
			{
				return new JValue(text);
			}
		}
	}
}
