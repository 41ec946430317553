/*
 * Categories of network packet, numbered 0 through 5 in declaration order.
 */
namespace Ixtarex.Engine
{
    public enum NetworkPacketType
    {
        Ping,
        Synchronization,
        RPC,
        Frame,
        SimpleServerData,
        Custom
    }
}
