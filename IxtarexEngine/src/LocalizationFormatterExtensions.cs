using Ixtarex.Localization;

namespace Ixtarex.Engine
{
	public static class LocalizationFormatterExtensions
	{
		/// <summary>
		/// The world's localization formatter (a scene or game definition component); null
		/// without one.
		/// </summary>
		public static LocalizationFormatter GetLocalizationFormatter(this World world)
		{
			return world?.GetGlobalComponent<LocalizationFormatter>() ?? GameApplication.Instance?.GameDefinition?.GetComponent<LocalizationFormatter>();
		}
	}
}
