namespace Game.GameLogic
{
    /// <summary>
    /// BeatHold, BeatSwipe and BeatPattern import this namespace and use
    /// none of its types; the marker makes it exist.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}
