namespace Ixtarex.Engine
{
    /// <summary>
    /// Primitive types.
    /// </summary>
    public enum PrimitiveType
    {
        /// <summary>
        /// Primitives of list points.
        /// </summary>
        PointList = 0,
        /// <summary>
        /// Primitives of list triangles.
        /// </summary>
        TriangleList,
        /// <summary>
        /// Primitives of list lines.
        /// </summary>
        LineList,
        /// <summary>
        /// Primitives of list lines strip.
        /// </summary>
        LineStripList,
        /// <summary>
        /// Primitives of indexed triangles.
        /// </summary>
        IndexedTriangleList,
        /// <summary>
        /// Primitives of indexed lines.
        /// </summary>
        IndexedLineList,
        /// <summary>
        /// Primitives of indexed lines strip.
        /// </summary>
        IndexedLineStripList
    }
}
