/*
 * Gradient fill shape: linear or radial.
 */
namespace Ixtarex.Engine.UI.Flash.Display
{
    public enum GradientType
    {
        Linear,
        Radial
    }
}
