namespace Ixtarex.Engine.Commands
{
	/// <summary>
	/// DancersList (001) imports this namespace and uses
	/// none of its types; the marker makes it exist.
	/// </summary>
	internal static class NamespaceMarker
	{
	}
}
