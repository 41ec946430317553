/*
 * A spatial volume that gives inner and outer influence distance and weight at a point, and its
 * volume-to-world matrix.
 */
namespace Ixtarex.Engine
{
    public interface Volume
    {
        bool GetInnerInfluence(Vector3 pos, out float innerDist, out float innerWeight);
        bool GetOuterInfluence(Vector3 pos, out float outerDist, out float outerWeight);
        Matrix4 GetVolumeToWorld();
    }
}
