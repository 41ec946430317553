namespace CSToUIGlueCore
{
    /// <summary>
    /// BeatActionResult and NavigationBar import this namespace and use
    /// none of its types; the marker makes it exist.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}
