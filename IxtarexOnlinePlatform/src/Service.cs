/*
 * Base class for the services: a service can be used only after Session is assigned, because
 * Federation, CancellationToken and JsonRequest read through Session on every access and throw
 * NullReferenceException while it is null.
 */
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Http;

namespace Ixtarex.OnlinePlatform
{
    public abstract class Service
    {
        public Session Session { get; internal set; }

        protected Federation Federation
        {
            get { return Session.Federation; }
        }

        protected CancellationToken CancellationToken
        {
            get { return Session.CancellationToken; }
        }

        protected Task<JsonResponse> JsonRequest(FedRequestMessage request, CancellationToken ct)
        {
            return Session.JsonRequest(request, ct);
        }
    }
}
