/*
 * A deferred reference that reports whether it is valid and resolves to an object on demand.
 */
using Newtonsoft.Json;

namespace Ixtarex.Engine
{
    public interface IUnresolvedReference
    {
        bool Valid { get; }

        object Resolve();
    }
}
