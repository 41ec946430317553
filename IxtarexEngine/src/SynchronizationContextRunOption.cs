/*
 * Post or Send dispatch; Default is an alias of Send and shares its value, 1.
 */
namespace Ixtarex.Engine
{
    public enum SynchronizationContextRunOption
    {
        Post,
        Send,
        Default = Send
    }
}
