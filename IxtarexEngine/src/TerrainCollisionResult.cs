using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Represents a ray cast hit result.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct TerrainCollisionResult
    {
        /// <summary>
        /// True if the terrain was hit.
        /// </summary>
        public bool Collided;

        /// <summary>
        /// The hit point.
        /// </summary>
        public Vector3 Position;

        /// <summary>
        /// The hit point in geometry texture coordinates.
        /// </summary>
        public Vector2 TerrainUV;
    };
}
