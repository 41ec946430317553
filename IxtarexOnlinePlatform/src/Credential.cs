using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using Newtonsoft.Json;

namespace Ixtarex.OnlinePlatform
{
    /// <summary>
    /// Kind of account a credential names. The lower-case names are the ones sent to the backend
    /// ("facebook:1234"); the Pascal-case names are the same values under the engine's spelling.
    /// </summary>
    public enum CredentialType
    {
        unknown = 0,
        fed_id,
        anonymous,
        device,
        facebook,
        gamecenter,
        gllive,
        gameapi,
        gamecircle,
        msn,
        unique_clan_id,

        Facebook = facebook,
        GameCenter = gamecenter,
        GLLive = gllive,
        GameApi = gameapi,
        GameCircle = gamecircle,
        Msn = msn,
        UniqueClanId = unique_clan_id,
    }

    /// <summary>
    /// An account name on the backend: a type and a user name, written "type:username"
    /// (for example "fed_id:42" or "anonymous:3f2a..."). Credential.Me stands for the session's own
    /// user and is written "me".
    /// </summary>
    [JsonConverter(typeof(CredentialConverter))]
    public struct Credential : IEquatable<Credential>
    {
        static readonly Dictionary<CredentialType, string> wireNames = typeof(CredentialType)
            .GetFields(BindingFlags.Public | BindingFlags.Static)
            .Where(f => f.Name.ToLowerInvariant() == f.Name)
            .ToDictionary(f => (CredentialType)f.GetValue(null), f => f.Name);

        /// <summary>The session's own user.</summary>
        public static readonly Credential Me = new Credential(CredentialType.unknown, "me");

        public CredentialType CredentialType { get; }

        public string Username { get; }

        public Credential(CredentialType credentialType, string username)
        {
            CredentialType = credentialType;
            Username = username;
        }

        /// <summary>A credential that names someone (default(Credential) does not).</summary>
        public bool IsValid => !string.IsNullOrEmpty(Username);

        /// <summary>True for the social network accounts.</summary>
        public bool IsSns => CredentialType == CredentialType.facebook
            || CredentialType == CredentialType.gamecenter
            || CredentialType == CredentialType.gllive
            || CredentialType == CredentialType.gamecircle
            || CredentialType == CredentialType.msn;

        public static string TypeName(CredentialType type)
        {
            return wireNames.TryGetValue(type, out string name) ? name : type.ToString().ToLowerInvariant();
        }

        /// <summary>
        /// "type:username" with a known type, otherwise the text as a plain user name.
        /// </summary>
        public static Credential Parse(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return default(Credential);
            }
            int colon = text.IndexOf(':');
            if (colon > 0)
            {
                string prefix = text.Substring(0, colon);
                foreach (var pair in wireNames)
                {
                    if (pair.Value == prefix)
                    {
                        return new Credential(pair.Key, text.Substring(colon + 1));
                    }
                }
            }
            return new Credential(CredentialType.unknown, text);
        }

        public string ToUrlEncodedString()
        {
            return WebUtility.UrlEncode(ToString());
        }

        public override string ToString()
        {
            if (Username == null)
            {
                return "";
            }
            return CredentialType == CredentialType.unknown ? Username : $"{TypeName(CredentialType)}:{Username}";
        }

        public static implicit operator string(Credential credential) => credential.ToString();

        public static implicit operator Credential(string text) => Parse(text);

        public bool Equals(Credential other) => ToString() == other.ToString();

        public override bool Equals(object obj) => obj is Credential other && Equals(other);

        public override int GetHashCode() => ToString().GetHashCode();

        public static bool operator ==(Credential a, Credential b) => a.Equals(b);

        public static bool operator !=(Credential a, Credential b) => !a.Equals(b);
    }

    /// <summary>
    /// Reads and writes a Credential as its "type:username" text.
    /// </summary>
    public class CredentialConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
            => objectType == typeof(Credential) || objectType == typeof(Credential?);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return objectType == typeof(Credential?) ? (object)null : default(Credential);
            }
            return Credential.Parse(Convert.ToString(reader.Value));
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToString());
        }
    }
}
