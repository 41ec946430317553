using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ixtarex.Util
{
    /// <summary>
    /// JSON text helpers over Newtonsoft's JToken.
    /// </summary>
    public static class Json
    {
        /// <summary>
        /// Parses any JSON value. Null or blank text gives null.
        /// </summary>
        public static JToken Load(string text)
        {
            return string.IsNullOrWhiteSpace(text) ? null : JToken.Parse(text);
        }

        /// <summary>
        /// Parses a JSON object; throws when the text holds another kind of value.
        /// </summary>
        public static JObject LoadObject(string text)
        {
            return string.IsNullOrWhiteSpace(text) ? null : JObject.Parse(text);
        }

        /// <summary>
        /// The token as JSON text without indentation or line breaks.
        /// </summary>
        public static string ToCompactString(this JToken token)
        {
            return token?.ToString(Formatting.None);
        }

        /// <summary>
        /// Copies the token's properties onto the members of an existing object.
        /// </summary>
        public static void Populate(this JToken token, object target)
        {
            if (token == null || target == null)
            {
                return;
            }
            using (var reader = token.CreateReader())
            {
                JsonSerializer.CreateDefault().Populate(reader, target);
            }
        }

        public static string SafeGetString(this JToken token, string key, string defaultValue = null)
        {
            var value = (token as JObject)?[key];
            if (value == null || value.Type == JTokenType.Null)
            {
                return defaultValue;
            }
            return value.Type == JTokenType.String ? (string)value : value.ToCompactString();
        }

        public static bool SafeGetBool(this JToken token, string key, bool defaultValue = false)
        {
            var value = (token as JObject)?[key];
            if (value == null)
            {
                return defaultValue;
            }
            try
            {
                return value.ToObject<bool>();
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
    }
}
