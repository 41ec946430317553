/*
 * Navigation mesh contract with an initialization flag and call, height and over-mesh queries
 * within a downward distance, point snapping, and triangle exports.
 */
namespace Ixtarex.Engine
{
    public interface INavMesh
    {
        bool IsInitialized { get; }
        void Initialize();
        float GetHeight(Vector3 position, float down);
        bool SnapToNavMesh(Vector3 point, Vector3 maxDistance, out Vector3 snapedPoint);
        bool IsOverNavMesh(Vector3 position, float down);
        Vector3[] TriangulateNavigableAreas();
        Vector3[] GetNavMeshTriangles();
    }
}
