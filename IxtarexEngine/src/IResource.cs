/*
 * Anything identified by a resource name string.
 */
namespace Ixtarex.Engine
{
    public interface IResource
    {
        string ResourceName { get; }
    }
}
