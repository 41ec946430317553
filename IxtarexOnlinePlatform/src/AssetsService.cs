/*
 * Fetches assets and related data over the online platform's request path, and hands back raw
 * bytes, text or parsed JSON. Each method builds a request through AssetsApi, sets the shared
 * 40-second timeout, sends it through a Federation, checks the cancellation token, then reads the
 * response body. The static GetJsonAsset creates its own Federation from a client id and switcher
 * URL, so it needs no Session. The instance methods use the service's Session and Federation
 * instead. Each request is disposed by its using block once the body has been read.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ixtarex.OnlinePlatform
{
    public class AssetsService : Service
    {
        /// <summary>
        /// Applied to every request here; 40 * 1000 ms is 40 seconds.
        /// </summary>
        const int AssetRequestTimeoutMilliseconds = 40 * 1000;

        public static async Task<JToken> GetJsonAsset(string clientId, string EnvironmentSwitcherUrl, string assetName, CancellationToken ct)
        {
            using (var request = AssetsApi.GetGetAssetRequest(clientId, assetName))
            {
                var federation = new Federation(clientId, EnvironmentSwitcherUrl);
                request.Timeout = AssetRequestTimeoutMilliseconds;
                var response = await federation.SendRequest(request, ct);
                // Checked after each await, so a token cancelled while the send or read was in
                // flight still stops the method before it parses anything.
                ct.ThrowIfCancellationRequested();

                var responseText = await response.GetMessage();
                ct.ThrowIfCancellationRequested();

                // Parsing as JToken rather than JObject means a top-level array or plain value is
                // also accepted here.
                return JToken.Parse(responseText);
            }
        }

        /// <summary>
        /// Downloads an asset and returns it as json. It throws an exception if the asset in not a json file.
        /// </summary>
        /// <param name="assetName">Asset name.</param>
        public async Task<JObject> GetJsonAsset(string assetName, CancellationToken ct)
        {
            byte[] assetBytes = await Session.GetService<AssetsService>().GetAsset(assetName, null, ct);
            ct.ThrowIfCancellationRequested();

            // Decodes the whole byte array as UTF-8; JObject.Parse throws when the text is not a
            // JSON object, which is how a non-JSON asset shows up to the caller.
            return JObject.Parse(System.Text.Encoding.UTF8.GetString(assetBytes, 0, assetBytes.Length));
        }

        public async Task<byte[]> GetAsset(string assetName, RangeHeaderValue range = null, CancellationToken ct = default)
        {
            using (var request = AssetsApi.GetGetAssetRequest(Session, assetName))
            {
                request.Timeout = AssetRequestTimeoutMilliseconds;
                // The optional range is set on the request, so a caller can fetch only part of an
                // asset.
                request.Headers.Range = range;
                var response = await Federation.SendRequest(request, ct);
                
                ct.ThrowIfCancellationRequested();

                return await response.Content.ReadAsByteArrayAsync();
            }
        }

        public async Task<(byte[], string)> GetAssetEtag(string assetName, EntityTagHeaderValue etag, RangeHeaderValue range = null, CancellationToken ct = default)
        {
            using (var request = AssetsApi.GetGetAssetRequest(Session, assetName))
            {
                request.Timeout = AssetRequestTimeoutMilliseconds;
                request.Headers.Range = range;
                // If-None-Match is added only when the caller has an etag, so a first download
                // sends no condition.
                if (etag != null)
                {
                    request.Headers.IfNoneMatch.Add(etag);
                }

                var response = await Federation.SendRequest(request, ct);
                ct.ThrowIfCancellationRequested();

                // Returns the body together with the response's ETag tag, or null as the tag when
                // the response has no ETag header.
                return (await response.Content.ReadAsByteArrayAsync(), response.Headers.ETag?.Tag);
            }
        }

        public async Task<string> GetAssetUrl(string assetName, CancellationToken ct)
        {
            using (var request = AssetsApi.GetGetAssetUrlRequest(Session, assetName))
            {
                request.Timeout = AssetRequestTimeoutMilliseconds;
                var response = await Federation.SendRequest(request, ct);

                ct.ThrowIfCancellationRequested();

                var content = await response.Content.ReadAsByteArrayAsync();
                // The URL is the body text, decoded as UTF-8.
                return System.Text.Encoding.UTF8.GetString(content);
            }
        }

        public async Task<string> GetAssets(string clientId, CancellationToken ct = default)
        {
            // This request is built from a client id rather than the Session, unlike the other
            // instance requests.
            using (var request = AssetsApi.GetGetAssetsRequest(clientId))
            {
                request.Timeout = AssetRequestTimeoutMilliseconds;
                var response = await Federation.SendRequest(request, ct);

                ct.ThrowIfCancellationRequested();

                return await response.Content.ReadAsStringAsync();
            }
        }

        public async Task<string> GetAssetMetadata(string assetName, string attribute = null, CancellationToken ct = default)
        {
            using (var request = AssetsApi.GetGetAssetMetadataRequest(Session, assetName, attribute))
            {
                request.Timeout = AssetRequestTimeoutMilliseconds;
                var response = await Federation.SendRequest(request, ct);

                ct.ThrowIfCancellationRequested();

                return await response.Content.ReadAsStringAsync();
            }
        }

        public async Task<byte[]> RedeemCoupon(string couponCode, CancellationToken ct)
        {
            using (var request = AssetsApi.GetRedeemCouponRequest(Session, couponCode))
            {
                request.Timeout = AssetRequestTimeoutMilliseconds;
                HttpResponseMessage response = await Federation.SendRequest(request, ct);

                ct.ThrowIfCancellationRequested();
                return await response.Content.ReadAsByteArrayAsync();
            }
        }
    }
}
