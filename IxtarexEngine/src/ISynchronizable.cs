/*
 * Decides, per Connection, whether to synchronize, and returns the result as a bool.
 */
namespace Ixtarex.Engine
{
    public interface ISynchronizable
    {
        bool SynchronizeForConnection(Connection connection);
    }
}
