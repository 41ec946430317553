using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ixtarex.Engine
{
	/// <summary>
	/// The application's preferences (debug and developer settings that outlive a run), one JSON
	/// object in AppPreferences.json of the save folder. Its values are the properties that the
	/// settings components of an [AppPreferencesClass(true)] class export to it ([ExportSettings]
	/// with FileId.AppPreferences), under their keys: they take the file's values at start, and a
	/// save writes theirs.
	/// </summary>
	public static class AppPreferences
	{
		public const string FileName = "AppPreferences.json";

		public static JObject Values { get; private set; } = new JObject();

		private static IEnumerable<(Component Holder, PropertyInfo Property, string Key)> Exported =>
			from holder in GameApplication.Instance?.Settings?.Components ?? Enumerable.Empty<Component>()
			where holder.GetType().GetCustomAttribute<AppPreferencesClassAttribute>()?.Enabled == true
			from property in holder.GetType().GetProperties()
			let export = property.GetCustomAttribute<ExportSettingsAttribute>()
			where export?.FileId == ExporterSettingsComponent.FileId.AppPreferences
			select (holder, property, export.Key);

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
			foreach ((Component holder, PropertyInfo property, string key) in Exported)
			{
				if (Values.TryGetValue(key, out JToken value))
				{
					property.SetValue(holder, value.ToObject(property.PropertyType));
				}
			}
		}

		public static void SavePreferences()
		{
			foreach ((Component holder, PropertyInfo property, string key) in Exported)
			{
				Values[key] = new JValue(property.GetValue(holder));
			}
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
