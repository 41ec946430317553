/*
 * Outcome codes for a social network service operation.
 */
namespace Ixtarex.Engine
{
    public enum SnsResult
    {
        Ok,
        NotSent,
        Cancelled,
        Failed,
        Connecting,
        Ignored
    }
}
