using System;
using System.Reflection;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Defines information about a custom vertex type.
    /// </summary>
    public struct VertexFieldInfo
    {
        /// <summary>
        /// The field that maps to this vertex attribute.
        /// </summary>
        public FieldInfo FieldInfo;
        public VertexAttribute Attribute;
        /// <summary>
        /// Byte offset of the field inside the vertex struct.
        /// </summary>
        public int Offset;
    }
}
