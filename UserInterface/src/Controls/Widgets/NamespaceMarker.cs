namespace UserInterface.Controls.Widgets
{
    /// <summary>
    /// TapAccuracyRange imports this namespace and uses none of its types; the marker makes it
    /// exist while LoadingControl is left out.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}
