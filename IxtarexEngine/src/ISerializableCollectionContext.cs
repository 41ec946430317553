/*
 * Serialization context for collections that reads from and writes to a BitStream.
 */
namespace Ixtarex.Engine
{
    public interface ISerializableCollectionContext : ISerializationContext
    {
        object SynchronizeFrom(BitStream bitstream);
        void SynchronizeTo(BitStream bitstream);
    }
}
