namespace Ixtarex.Engine.UI.Container
{
    /// <summary>
    /// CharacterSelection (005) imports this namespace and uses
    /// none of its types; the marker makes it exist.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}
