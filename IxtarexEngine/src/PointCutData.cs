/*
 * Holds a location name with a JSON object payload kept as a raw string, a parsed JObject, or
 * both. Setting one form clears the other, and the missing form is rebuilt from the kept one when
 * it is read.
 */
using Ixtarex.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ixtarex.Engine
{
    public class PointCutData
    {
        private string stringValue;
        private JObject jsonValue;

        public string Location { get; private set; }
        public string ValueString
        {
            get
            {
                // Prefers the stored string. When only the parsed object is held, it is
                // re-serialized on every read and not cached.
                return stringValue ?? Json.ToCompactString(Value);
            }
            private set
            {
                if (stringValue != value)
                {
                    // Drops the old parse so that Value cannot disagree with the new string.
                    jsonValue = null;
                    stringValue = value;
                }
            }
        }

        [SerializeIgnore]
        public JObject Value
        {
            get
            {
                // Parses on first read and caches the result, leaving both forms set until one
                // setter changes.
                return jsonValue ?? (jsonValue = stringValue != null ? Json.LoadObject(stringValue) : null);
            }
            private set
            {
                if (jsonValue != value)
                {
                    stringValue = null;
                    jsonValue = value;
                }
            }
        }

        public PointCutData()
        {
        }

        public PointCutData(string location, string jsonString)
        {
            Location = location;
            ValueString = jsonString;
        }

        /// <summary>
        /// Serializes the object to a string now, so it is parsed into a JObject only when Value is
        /// first read.
        /// </summary>
        public PointCutData(string location, object value) : this(location, JsonConvert.SerializeObject(value))
        {
        }
    }
}
