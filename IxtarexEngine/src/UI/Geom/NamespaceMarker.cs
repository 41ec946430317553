namespace Ixtarex.Engine.UI.Geom
{
	/// <summary>
	/// HUD and Leaderboard (005) imports this namespace and uses none of its types; the marker makes it exist.
	/// </summary>
	internal static class NamespaceMarker
	{
	}
}
