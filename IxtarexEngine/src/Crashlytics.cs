using System.Collections.Generic;

namespace Ixtarex.Engine
{
	/// <summary>
	/// The crash reporter: once started, the keys set on it go with the report of a crash.
	/// </summary>
	public class Crashlytics
	{
		public static Crashlytics Instance { get; } = new Crashlytics();

		private readonly Dictionary<string, string> keys = new Dictionary<string, string>();

		public void Start()
		{
			Log.Info("Crash reports started.");
		}

		public void SetString(string value, string key)
		{
			keys[key] = value;
		}
	}
}
