/*
 * Holds a value and its type, and tells whether the value changed or needs a full write.
 */
using System;

namespace Ixtarex.Engine
{
    public interface ISerializationContext
    {
        void Initialize(object value, Type type);
        bool DidValueChange(object value);
        bool IsFullWriteRequired(object value);
    }
}
