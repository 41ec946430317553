namespace Ixtarex.Engine.Templates
{
    /// <summary>
    /// DancersList imports this namespace and uses none of its types; the marker makes it exist.
    /// It is declared here, not in the engine, where the engine's own "Templates." names mean
    /// Ixtarex.Templates.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}
