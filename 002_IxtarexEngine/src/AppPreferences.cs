using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ixtarex.Engine
{
	/// <summary>
	/// The application's preferences (debug and developer settings that outlive a run), one JSON
	/// object in AppPreferences.json of the save folder.
	/// </summary>
	public static class AppPreferences
	{
		public const string FileName = "AppPreferences.json";

		public static JObject Values { get; private set; } = new JObject();

		/// <summary>
		/// Reads the file; without one, or with one that is not a JSON object, the preferences are
		/// empty.
		/// </summary>
		public static void LoadPreferences()
		{
			Values = new JObject();
			if (!SaveStream.Exists(FileName))
			{
				return;
			}
			try
			{
				Values = JObject.Parse(SaveStream.ReadAllText(FileName));
			}
			catch (JsonException ex)
			{
				Log.Warning($"{FileName} is not valid and is ignored: {ex.Message}");
			}
		}

		public static void SavePreferences()
		{
			using (SaveStream stream = SaveStream.OpenWrite(FileName))
			{
				if (stream.IsOpen && stream.CanWrite)
				{
					stream.Write(Values.ToString(Formatting.Indented));
				}
			}
		}
	}
}
