namespace Ixtarex.Engine.Components
{
	/// <summary>
	/// The game (MidiParserComponent, GameVssManagerComponent, DancersList) imports this namespace and uses
	/// none of its types; the marker makes it exist.
	/// </summary>
	internal static class NamespaceMarker
	{
	}
}
