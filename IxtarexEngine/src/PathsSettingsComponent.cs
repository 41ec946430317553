using Ixtarex.Util;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Where the engine finds its configuration files, relative to the data path. Games derive
	/// from it to add their own paths.
	/// </summary>
	[Component("Settings/PathsSettings", false)]
	[KeepInHeadlessMode(true)]
	public class PathsSettingsComponent : Component
	{
		/// <summary>
		/// The glue file: client id, bundle id, version and revision, game codes, DLC slot.
		/// </summary>
		public static string GlueFilePath { get; set; } = "Config/Glue.json";
	}
}
