/*
 * Lists messaging transport kinds, numbered 0 to 5 in declaration order.
 */
namespace Ixtarex.Engine
{
    public enum MessagingTransportType
    {
        secured,
        inbox,
        apns,
        mpns,
        gcm,
        wns
    }
}
