using System.Net.Http;
using Newtonsoft.Json.Linq;

namespace Ixtarex.OnlinePlatform
{
    /// <summary>
    /// Requests of the profanity filter: POST words (word, language, bad) ; POST words/delete
    /// (word, language) ; GET words ; POST filter (language, message).
    /// "words" answers {"bad": {language: [words]}, "good": {language: [words]}}; "filter" answers
    /// {"message": filtered text, "has_profanity": bool, "words": [bad words found]}.
    /// </summary>
    public static class ProfanityApi
    {
        static readonly OnlineService Service = OnlineService.FromName("profanity");
        const string Scope = "message";

        public static FedRequestMessage AddWord(Session session, string word, string language, bool isBadWord)
        {
            var request = new FedRequestMessage(session, HttpMethod.Post, Service, "words", Scope);
            request.Parameters["word"] = word;
            request.Parameters["language"] = language;
            request.Parameters["bad"] = isBadWord;
            return request;
        }

        public static FedRequestMessage RemoveWord(Session session, string word, string language)
        {
            var request = new FedRequestMessage(session, HttpMethod.Post, Service, "words/delete", Scope);
            request.Parameters["word"] = word;
            request.Parameters["language"] = language;
            return request;
        }

        public static FedRequestMessage ShowWords(Session session) => new FedRequestMessage(session, HttpMethod.Get, Service, "words", Scope);

        public static FedRequestMessage FilterMessage(Session session, string language, string message)
        {
            var request = new FedRequestMessage(session, HttpMethod.Post, Service, "filter", Scope);
            request.Parameters["language"] = language;
            request.Parameters["message"] = message;
            return request;
        }
    }

    /// <summary>
    /// The filter's word lists as ShowWords answered them.
    /// </summary>
    public class Profanity
    {
        public Profanity(JObject data)
        {
            Data = data;
        }

        public JObject Data { get; }
    }

    /// <summary>
    /// A message after the profanity filter: Message is the text to show (the original when the
    /// answer has none).
    /// </summary>
    public class FilteredMessage
    {
        public FilteredMessage(JObject data, string language, string originalMessage)
        {
            Language = language;
            OriginalMessage = originalMessage;
            Message = (string)data?["message"] ?? originalMessage;
            HasBadWords = (bool?)data?["has_profanity"] ?? false;
        }

        public string Language { get; }

        public string OriginalMessage { get; }

        public string Message { get; }

        public bool HasBadWords { get; }
    }
}
