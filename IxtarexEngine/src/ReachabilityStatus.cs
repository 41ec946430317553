/*
 * Network reachability states; Invalid is -1, so NotReachable stays at 0.
 */
namespace Ixtarex.Engine
{
    public enum ReachabilityStatus
    {
        Invalid            = -1,
        NotReachable       = 0,
        ReachableViaWiFi   = 1,
        ReachableViaWWAN   = 2,
    };
}
