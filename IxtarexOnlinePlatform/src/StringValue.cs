using System;
using Ixtarex.Util;
using Newtonsoft.Json;

namespace Ixtarex.OnlinePlatform
{
    /// <summary>
    /// A value of a backend field that is one word out of a set the server defines ("open",
    /// "public"...). Two values are equal when they are of the same type and word. Written to
    /// JSON as the word.
    /// </summary>
    [JsonConverter(typeof(StringValueConverter))]
    public abstract class StringValue : IEquatable<StringValue>
    {
        protected StringValue(string value)
        {
            Value = value;
        }

        public string Value { get; }

        public override string ToString() => Value;

        public bool Equals(StringValue other) => !ReferenceEquals(other, null) && other.GetType() == GetType() && other.Value == Value;

        public override bool Equals(object obj) => Equals(obj as StringValue);

        public override int GetHashCode() => Value?.GetHashCode() ?? 0;

        public static bool operator ==(StringValue a, StringValue b) => ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);

        public static bool operator !=(StringValue a, StringValue b) => !(a == b);
    }

    /// <summary>
    /// Reads a StringValue type from its word through the type's (string) constructor.
    /// </summary>
    public class StringValueConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => typeof(StringValue).IsAssignableFrom(objectType);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }
            return SuperActivator.CreateInstance(objectType, Convert.ToString(reader.Value));
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value?.ToString());
        }
    }

    /// <summary>How players join a clan: "open" (anyone joins at once), "approval" (an owner accepts each request), "closed".</summary>
    public sealed class ClanMembership : StringValue
    {
        public static readonly ClanMembership Open = new ClanMembership("open");

        public ClanMembership(string value) : base(value)
        {
        }
    }

    /// <summary>Kind of group on the backend ("clan", "team"...).</summary>
    public sealed class ClanType : StringValue
    {
        public ClanType(string value) : base(value)
        {
        }
    }

    /// <summary>Who finds the clan by search: "public" or "private".</summary>
    public sealed class ClanVisibility : StringValue
    {
        public ClanVisibility(string value) : base(value)
        {
        }
    }

    /// <summary>Order of wall posts ("newest", "oldest").</summary>
    public sealed class WallSortType : StringValue
    {
        public WallSortType(string value) : base(value)
        {
        }
    }
}
