using System.Net;
using System.Net.Http;

namespace Ixtarex.OnlinePlatform
{
    /// <summary>
    /// Requests of the asset service: GET assets/{clientId}/{name} (the file) ;
    /// GET assets/{clientId}/{name}/url ; GET assets/{clientId}/{name}/metadata?attribute= ;
    /// GET assets/{clientId} (the list) ; POST coupons/{code}/redeem.
    /// </summary>
    public static class AssetsApi
    {
        const string Scope = "asset";

        static string AssetPath(string clientId, string assetName) => $"assets/{WebUtility.UrlEncode(clientId)}/{WebUtility.UrlEncode(assetName)}";

        /// <summary>A request without session, for assets that are read before anyone signs in.</summary>
        public static FedRequestMessage GetGetAssetRequest(string clientId, string assetName)
            => new FedRequestMessage(OnlineService.Asset, AssetPath(clientId, assetName), null, clientId);

        public static FedRequestMessage GetGetAssetRequest(Session session, string assetName)
            => new FedRequestMessage(session, HttpMethod.Get, OnlineService.Asset, AssetPath(session.ClientId, assetName), Scope);

        public static FedRequestMessage GetGetAssetUrlRequest(Session session, string assetName)
            => new FedRequestMessage(session, HttpMethod.Get, OnlineService.Asset, AssetPath(session.ClientId, assetName) + "/url", Scope);

        public static FedRequestMessage GetGetAssetsRequest(string clientId)
            => new FedRequestMessage(OnlineService.Asset, $"assets/{WebUtility.UrlEncode(clientId)}", null, clientId);

        public static FedRequestMessage GetGetAssetMetadataRequest(Session session, string assetName, string attribute)
        {
            var request = new FedRequestMessage(session, HttpMethod.Get, OnlineService.Asset, AssetPath(session.ClientId, assetName) + "/metadata", Scope);
            request.Parameters["attribute"] = attribute;
            return request;
        }

        public static FedRequestMessage GetRedeemCouponRequest(Session session, string couponCode)
            => new FedRequestMessage(session, HttpMethod.Post, OnlineService.Asset, $"coupons/{WebUtility.UrlEncode(couponCode)}/redeem", Scope);
    }

    /// <summary>
    /// Calls of the game portal: POST {request} with the parameters and the access token.
    /// </summary>
    public static class GamePortalApi
    {
        public static FedRequestMessage SendRequest(Session session, string request, string accessToken, Ixtarex.Http.RequestParameters parameters)
        {
            // The token is put in the parameters itself; no Session on the message, so no other
            // token is added when it is sent.
            var message = new FedRequestMessage(OnlineService.GamePortal, request, session.Federation.DatacenterName, session.ClientId);
            message.Method = HttpMethod.Post;
            if (parameters != null)
            {
                foreach (var pair in parameters)
                {
                    message.Parameters[pair.Key] = pair.Value;
                }
            }
            message.Parameters["access_token"] = accessToken;
            return message;
        }
    }
}
