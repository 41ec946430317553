/*
 * Scalar component types for vertex attributes.
 */
using System;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Available vertex attribute types.
    /// </summary>
    public enum VertexAttributeTypes
    {
        Byte        = 0,
        UByte       = 1,
        Short       = 2,
        UShort      = 3,
        Int         = 4,
        UInt        = 5,
        Float       = 6,
        /// <summary>
        /// Count is 7, one past Float; Unknown is 255, the byte maximum, outside that range.
        /// </summary>
        Count,
        Unknown = byte.MaxValue
    };
}
