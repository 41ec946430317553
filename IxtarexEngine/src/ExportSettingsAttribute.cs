using System;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Exports the property under Key into the settings file that FileType and FileId name (see
	/// ExporterSettingsComponent).
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class ExportSettingsAttribute : Attribute
	{
		public ExporterSettingsComponent.FileType FileType { get; private set; }

		public ExporterSettingsComponent.FileId FileId { get; private set; }

		public string Key { get; private set; }

		public ExportSettingsAttribute(ExporterSettingsComponent.FileType fileType, ExporterSettingsComponent.FileId fileId, string key)
		{
			FileType = fileType;
			FileId = fileId;
			Key = key;
		}
	}
}
