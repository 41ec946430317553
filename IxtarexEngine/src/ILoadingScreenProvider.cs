/*
 * Supplies a loading-screen GameObject plus flags for updating on load and visibility across
 * views.
 */
namespace Ixtarex.Engine
{
    public interface ILoadingScreenProvider
    {
        GameObject GameObject { get; }
        bool UpdateOnLoad { get; set; }
        bool VisibleInAllViews { get; set; }
    }
}
