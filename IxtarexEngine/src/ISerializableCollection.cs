using System.Collections.Generic;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Interface for collections that can be synchronized via network.
    /// </summary>
    public interface ISerializableCollection
    {
        /// <summary>
        /// Makes the context that tracks this collection's state for delta synchronization.
        /// </summary>
        ISerializableCollectionContext MakeCollectionSerializationContext();

        /// <summary>
        /// The list form is used for full writes. SerializeFromList must accept what
        /// SerializeToList returns.
        /// </summary>
        List<object> SerializeToList();

        void SerializeFromList(List<object> list);
    }
}
