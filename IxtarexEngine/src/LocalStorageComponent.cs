using System.IO;
using Ixtarex.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Small values kept on the device between runs (language, install date...), as one JSON
	/// object in a file of the save folder. The file is read when the component is created and
	/// written by Save.
	/// </summary>
	[Component("Util/Local Storage", false)]
	[KeepInHeadlessMode(true)]
	public class LocalStorageComponent : Component
	{
		private JObject values = new JObject();

		/// <summary>
		/// The file name, relative to the save folder.
		/// </summary>
		public string FileName { get; set; } = "LocalStorage.json";

		protected override void OnCreate()
		{
			base.OnCreate();
			Load();
		}

		private void Load()
		{
			string path = FullPath;
			if (!File.Exists(path))
			{
				values = new JObject();
				return;
			}
			try
			{
				values = JObject.Parse(File.ReadAllText(path));
			}
			catch (JsonException ex)
			{
				Log.Warning($"Local storage {path} is not valid JSON and starts empty: {ex.Message}");
				values = new JObject();
			}
		}

		private string FullPath => Path.Combine(GlfStream.SavePath, FileName);

		public bool HasMember(string key)
		{
			return values[key] != null;
		}

		/// <summary>
		/// The stored value, or defaultValue when the key is missing or holds another type.
		/// </summary>
		public T Get<T>(string key, T defaultValue)
		{
			JToken token = values[key];
			if (token == null || token.Type == JTokenType.Null)
			{
				return defaultValue;
			}
			try
			{
				return token.ToObject<T>();
			}
			catch (System.Exception)
			{
				return defaultValue;
			}
		}

		public void Set<T>(string key, T value)
		{
			values[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
		}

		public void Remove(string key)
		{
			values.Remove(key);
		}

		public void Save()
		{
			string path = FullPath;
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, values.ToString(Formatting.Indented));
		}
	}
}
