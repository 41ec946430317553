namespace Ixtarex.Engine.Components
{
	/// <summary>
	/// The game's MidiParserComponent, GameVssManagerComponent and DancersList import this
	/// namespace and use none of its types; the marker makes it exist.
	/// </summary>
	internal static class NamespaceMarker
	{
	}
}
