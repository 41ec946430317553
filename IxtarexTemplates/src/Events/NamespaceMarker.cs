namespace Ixtarex.Templates.Events
{
    /// <summary>
    /// MainMenuButtons, SongDetailsHeader and TutorialScreensContainer (005) import this namespace and use
    /// none of its types; the marker makes it exist.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}
