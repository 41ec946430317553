using System;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Meshindex options
    /// </summary>
    [Flags]
    public enum MeshIndexOptions
    {
        /// <summary>
        /// Flag values: combine them with bitwise OR.
        /// </summary>
        None = 0,
        /// <summary>
        /// Indices are offset when the mesh is indexed.
        /// </summary>
        Translate = 1 << 0
    }
}
