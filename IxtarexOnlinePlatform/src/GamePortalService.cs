/*
 * Sends a named game portal request after first fetching an access token for the "auth" scope;
 * that token goes into the request GamePortalApi builds, and the JSON reply is returned.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Http;

namespace Ixtarex.OnlinePlatform
{
    public class GamePortalService : Service
    {
        public async Task<JsonResponse> SendRequest(string request, RequestParameters parameters, CancellationToken ct)
        {
            string token = await Session.GetAccessToken(new string[] { "auth" }, true, null, ct);
            using (var fedRequest = GamePortalApi.SendRequest(Session, request, token, parameters))
            {
                return await JsonRequest(fedRequest, ct);
            }
        }
    }
}
