using Newtonsoft.Json.Linq;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Reads the glue file (see PathsSettingsComponent.GlueFilePath) once, for the systems that
	/// need the store identifiers before the game definition exists. A game without a glue file
	/// gets an empty configuration.
	/// </summary>
	public class GlueSystem : ISystem
	{
		public JObject Config { get; private set; } = new JObject();

		public void OnCreate()
		{
			if (GlfStream.Exists(PathsSettingsComponent.GlueFilePath))
			{
				Config = Json.LoadObject(AssetStream.ReadAllText(PathsSettingsComponent.GlueFilePath, false));
			}
			else
			{
				Log.Warning($"No glue file {PathsSettingsComponent.GlueFilePath}.");
			}
		}

		public void OnUpdate(double dt)
		{
		}

		public void OnDestroy()
		{
		}
	}
}
