/*
 * Color space of the source data: linear at zero, or gamma.
 */
namespace Ixtarex.Engine
{
    public enum SourceColorSpace
    {
        Linear,
        Gamma
    }
}
