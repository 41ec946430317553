/*
 * Internal pair of a vertex value's scalar type and its array length.
 */
using System;

namespace Ixtarex.Engine
{
    internal struct VertexValueDescriptor
    {
        public VertexAttributeTypes ValueType;
        public int ArraySize;
    }
}
