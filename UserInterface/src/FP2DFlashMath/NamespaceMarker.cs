namespace FP2DFlashMath
{
    /// <summary>
    /// MainMenuButtons, SongDetailsHeader and TutorialScreensContainer import this namespace and use
    /// none of its types; the marker makes it exist.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}
