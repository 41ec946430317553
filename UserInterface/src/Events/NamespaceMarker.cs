namespace UserInterface.Events
{
	/// <summary>
	/// The HUD's BeatActionResult imports this namespace and uses none of its types; the marker makes it exist.
	/// </summary>
	internal static class NamespaceMarker
	{
	}
}
