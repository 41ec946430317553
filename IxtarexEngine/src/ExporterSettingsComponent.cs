namespace Ixtarex.Engine
{
	/// <summary>
	/// Exports settings into files; the ExportSettings attribute of a property names the file by
	/// its kind and its id.
	/// </summary>
	public class ExporterSettingsComponent : Component
	{
		public enum FileType
		{
			Json
		}

		public enum FileId
		{
			AppPreferences
		}
	}
}
