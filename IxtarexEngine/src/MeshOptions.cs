namespace Ixtarex.Engine
{
    /// <summary>
    /// mesh options
    /// </summary>
    [System.Flags]
    public enum MeshOptions
    {
        /// <summary>
        /// Flags: each bit marks one buffer as updatable.
        /// </summary>
        None = 0,
        DynamicVertex = 1 << 0,
        /// <summary>
        /// Set when the index buffer can be updated after creation.
        /// </summary>
        DynamicIndex = 1 << 1,
        /// <summary>
        /// Both DynamicVertex and DynamicIndex are enabled. It means that the mesh is partially or completly updatable.
        /// </summary>
        Dynamic = DynamicVertex | DynamicIndex
    }

    /// <summary>
    /// The class for a mesh statistics.
    /// </summary>
    public struct MeshStatistics
    {
        /// <summary>
        /// Size of the vertex buffer in bytes. Divided by VertexStride it gives the vertex count,
        /// for example 960 / 32 = 30 vertices.
        /// </summary>
        public uint VertexSizeInBytes;
        public uint VertexStride;
        /// <summary>
        /// Native buffer handles.
        /// </summary>
        public System.IntPtr VertexHandle;
        public uint IndexSizeInBytes;
        public System.IntPtr IndexHandle;
    }
}
