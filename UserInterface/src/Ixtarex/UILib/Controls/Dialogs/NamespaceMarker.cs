namespace Ixtarex.UILib.Controls.Dialogs
{
    /// <summary>
    /// HUD and Leaderboard import this namespace and use
    /// none of its types; the marker makes it exist.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}
