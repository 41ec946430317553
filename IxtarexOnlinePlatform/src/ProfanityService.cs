/*
 * Manages the profanity word list and filters messages: words are added or removed per language,
 * the full list is read back as a Profanity object, and FilterMessage wraps the server's filtered
 * result together with the original language and text.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Http;

namespace Ixtarex.OnlinePlatform
{
    public class ProfanityService : Service
    {
        /// <summary>
        /// The reply is discarded, so finishing without an exception is the only sign of success;
        /// RemoveWord works the same way.
        /// </summary>
        public async Task AddWord(string word, string language, bool isBadWord, CancellationToken ct)
        {
            using (var request = ProfanityApi.AddWord(Session, word, language, isBadWord))
            {
                var response = await Session.JsonRequest(request, ct);
            }
        }

        public async Task RemoveWord(string word, string language, CancellationToken ct)
        {
            using (var request = ProfanityApi.RemoveWord(Session, word, language))
            {
                var response = await Session.JsonRequest(request, ct);
            }
        }

        public async Task<Profanity> ShowWords(CancellationToken ct)
        {
            using (var request = ProfanityApi.ShowWords(Session))
            {
                var response = await Session.JsonRequest(request, ct);
                return new Profanity(response.Token as Newtonsoft.Json.Linq.JObject);
            }
        }

        public async Task<FilteredMessage> FilterMessage(string language, string message, CancellationToken ct)
        {
            using (var request = ProfanityApi.FilterMessage(Session, language, message))
            {
                var response = await Session.JsonRequest(request, ct);
                var token = response.Token as Newtonsoft.Json.Linq.JObject;
                // A token cancelled after the reply arrives yields null instead of an exception;
                // the other methods here do not check the token after the reply.
                if (ct.IsCancellationRequested)
                {
                    return null;
                }

                return new FilteredMessage(token, language, message);
            }
        }
    }
}
