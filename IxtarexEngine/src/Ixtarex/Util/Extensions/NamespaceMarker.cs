namespace Ixtarex.Util.Extensions
{
	/// <summary>
	/// The game (MainMenuComponent, SurveyComponent) imports this namespace and uses
	/// none of its types; the marker makes it exist.
	/// </summary>
	internal static class NamespaceMarker
	{
	}
}
