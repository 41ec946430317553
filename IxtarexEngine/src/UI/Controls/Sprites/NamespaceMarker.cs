namespace Ixtarex.Engine.UI.Controls.Sprites
{
    /// <summary>
    /// CharacterItem, MainMenuNavigationButton (005) import this namespace and use
    /// none of its types; the marker makes it exist.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}
