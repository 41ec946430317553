// Stand-in for the sound engine's device-level host (Ixtarex.VSSFramework): it keeps the audio actors, their
// variables and the progress clocks of the containers they play, plays nothing and writes each action to the
// console.

using System;
using System.Collections.Generic;
using Ixtarex.VSSFramework.Utils;

namespace Ixtarex.VSSFramework
{
	public static class SoundSystem
	{
		private static readonly object sync = new object();
		private static uint lastActorId;
		private static readonly Dictionary<uint, Dictionary<string, float>> actorVariables = new Dictionary<uint, Dictionary<string, float>>();
		private static readonly Dictionary<string, ProgressClock> containerClocks = new Dictionary<string, ProgressClock>();

		public static bool Initialized { get; private set; }

		public static void Initialize()
		{
			lock (sync)
			{
				if (!Initialized)
				{
					Initialized = true;
					Console.WriteLine("[VSS] sound system initialized, nothing is played");
				}
			}
		}

		public static uint CreateActor()
		{
			lock (sync)
			{
				uint id = ++lastActorId;
				actorVariables[id] = new Dictionary<string, float>();
				return id;
			}
		}

		public static void DestroyActor(uint actorId)
		{
			lock (sync)
			{
				actorVariables.Remove(actorId);
				string prefix = actorId + "/";
				foreach (string key in new List<string>(containerClocks.Keys))
				{
					if (key.StartsWith(prefix, StringComparison.Ordinal))
					{
						containerClocks.Remove(key);
					}
				}
			}
		}

		public static void StartAction(uint actorId, string actionLabel)
		{
			Console.WriteLine("[VSS] actor " + actorId + " action " + actionLabel);
		}

		public static void SetVariable(uint actorId, string name, float value)
		{
			lock (sync)
			{
				Dictionary<string, float> variables;
				if (actorVariables.TryGetValue(actorId, out variables))
				{
					variables[name] = value;
				}
			}
		}

		/// <summary>
		/// Starts the container's clock; false for an unknown actor or no container.
		/// </summary>
		public static bool StartProgress(uint actorId, string container)
		{
			lock (sync)
			{
				if (string.IsNullOrEmpty(container) || !actorVariables.ContainsKey(actorId))
				{
					return false;
				}
				containerClocks[actorId + "/" + container] = new ProgressClock();
				return true;
			}
		}

		public static bool StopProgress(uint actorId, string container)
		{
			lock (sync)
			{
				return containerClocks.Remove(actorId + "/" + container);
			}
		}

		/// <summary>
		/// Seconds since the container's clock started; false when it is not running.
		/// </summary>
		public static bool TryGetProgress(uint actorId, string container, out float seconds)
		{
			lock (sync)
			{
				ProgressClock clock;
				if (containerClocks.TryGetValue(actorId + "/" + container, out clock))
				{
					seconds = clock.Seconds;
					return true;
				}
				seconds = 0f;
				return false;
			}
		}
	}
}
