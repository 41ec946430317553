using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Ixtarex.OnlinePlatform
{
    /// <summary>
    /// Requests of the CRM: GET config/{credential}?selector= : the CRM settings that apply to the
    /// user (campaigns, server config), 404 "... needs a profile" while the user has no storage
    /// profile.
    /// </summary>
    public static class CrmApi
    {
        static readonly OnlineService Service = OnlineService.FromName("crm");

        public static FedRequestMessage GetConfigRequest(Session session, string selector)
            => GetConfigRequest(session, Credential.Me, selector);

        public static FedRequestMessage GetConfigRequest(Session session, Credential credential, string selector)
        {
            var request = new FedRequestMessage(session, HttpMethod.Get, Service, $"config/{credential.ToUrlEncodedString()}", "crm");
            request.Parameters["selector"] = selector;
            return request;
        }
    }

    /// <summary>
    /// The CRM settings of one user.
    /// </summary>
    public class Crm
    {
        public Crm(Session session, Credential credential)
        {
            Session = session;
            Credential = credential;
        }

        public Session Session { get; }

        public Credential Credential { get; }

        /// <summary>
        /// The settings under selector ("game" for the game's campaign and server config).
        /// </summary>
        public async Task<JToken> GetConfig(string selector, CancellationToken ct)
        {
            using (var request = CrmApi.GetConfigRequest(Session, Credential, selector))
            {
                return (await Session.JsonRequest(request, ct)).Token;
            }
        }
    }

    /// <summary>
    /// Messages of a user through one transport ("inbox", "push"...).
    /// </summary>
    public class Messaging
    {
        public Messaging(Session session, string transport)
        {
            Session = session;
            Transport = transport;
        }

        public Session Session { get; }

        public string Transport { get; }
    }
}
