/*
 * Holds debug app preferences. Each property is exported as a key of the app-preferences JSON file
 * and is shown as a checkbox, text box or combo box through its attributes. The settings can be
 * dumped to a JObject and loaded back from a JToken using the engine's template format.
 */
using System.ComponentModel;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Newtonsoft.Json.Linq;

namespace Game
{
	[AppPreferencesClass(true)]
	[Component("Util/Game Debug App Preference")]
	public class GameDebugAppPreferenceComponent : AbstractSettingsComponent
	{
		/// <summary>
		/// Serializes the component through its template object using the "j" format, then parses
		/// that text, so the result only holds what the template serializer writes.
		/// </summary>
		public JObject DumpToJObject()
		{
			var obj = TObject.FromObject(this);
			var data = obj.ToString("j");
			return JObject.Parse(data);
		}

		/// <summary>
		/// Treats the JSON text as a template named "AppPreference.tx" and applies its default
		/// template onto this component. Lists are overridden and callbacks replaced.
		/// </summary>
		public void SyncFromJToken(JToken data)
		{
			var context = this.World.CreateTemplateContext();
			var reader = TemplateReader.FromString(data.ToString(), "AppPreference.tx");
			var withTemplate = reader.ReadDefaultTemplate();

			// Applying a template rebinds the component's Template. The previous one is saved here
			// and restored afterwards so the component keeps its own template.
			var previousTemplate = this.Template;
			withTemplate.ApplyTo(this, ApplyOptions.OverrideList | ApplyOptions.ReplaceCallbacks, context);
			((ITemplatable)this).Template = previousTemplate;
		}

		[ExportSettings(ExporterSettingsComponent.FileType.Json, ExporterSettingsComponent.FileId.AppPreferences, "Online")]
		[AppPreferencesCheckBoxProperty("Online", "Online", false)]
		public bool Online { get; set; } = true;

		[ExportSettings(ExporterSettingsComponent.FileType.Json, ExporterSettingsComponent.FileId.AppPreferences, "ClientIdVersion")]
		[AppPreferencesTextBoxProperty("ClientIdVersion", "ClientIdVersion", "")]
		public string ClientIdVersion { get; set; } = "";

		[ExportSettings(ExporterSettingsComponent.FileType.Json, ExporterSettingsComponent.FileId.AppPreferences, "Silo")]
		[AppPreferencesTextBoxProperty("Silo", "Silo", "")]
		public string Silo { get; set; } = "";

		[ExportSettings(ExporterSettingsComponent.FileType.Json, ExporterSettingsComponent.FileId.AppPreferences, "Credential")]
		[AppPreferencesTextBoxProperty("Credential", "Credential", "")]
		public string Credential { get; set; } = "";

		[ExportSettings(ExporterSettingsComponent.FileType.Json, ExporterSettingsComponent.FileId.AppPreferences, "DeviceId")]
		[AppPreferencesTextBoxProperty("DeviceId", "DeviceId", "")]
		public string DeviceId { get; set; } = "";

		[ExportSettings(ExporterSettingsComponent.FileType.Json, ExporterSettingsComponent.FileId.AppPreferences, "ResetProfile")]
		[AppPreferencesCheckBoxProperty("ResetProfile", "ResetProfile", false)]
		public bool ResetProfile { get; set; } = false;

		/// <summary>
		/// The combo box offers exactly four choices, with the empty string first. Its labels and
		/// values are the same strings.
		/// </summary>
		[ExportSettings(ExporterSettingsComponent.FileType.Json, ExporterSettingsComponent.FileId.AppPreferences, "OverrideSilo")]
		[AppPreferencesComboBoxProperty("OverrideSilo", "OverrideSilo", "", new[] { "", "mdc", "hdc", "bdc" }, new object[] { "", "mdc", "hdc", "bdc" })]
		public string OverrideSilo { get; set; } = "";

		[ExportSettings(ExporterSettingsComponent.FileType.Json, ExporterSettingsComponent.FileId.AppPreferences, "FriendCode")]
		[AppPreferencesTextBoxProperty("FriendCode", "FriendCode", "")]
		public string FriendCode { get; set; } = "";
	}
}
