/*
 * Display modes: normal drawing, mask begin, end and disable, filtering begin and end, blend mode
 * setting, and hit shape.
 */
namespace Ixtarex.Engine.UI.Flash.Display
{
    public enum DisplayMode
    {
        Normal,
        DisableMask,
        BeginSubmitMask,
        EndSubmitMask,
        BeginFiltering,
        EndFiltering,
        SetBlendMode,
        DoHitShape
    }
}
