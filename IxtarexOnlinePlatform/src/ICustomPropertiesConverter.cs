using Newtonsoft.Json;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;
using System;

namespace Ixtarex.OnlinePlatform
{
    public class ICustomPropertiesConverter : JsonConverter
    {
        /// <summary>
        /// ThreadStatic makes the flag apply only to the thread doing the current write, so
        /// disabling the converter on one thread does not affect writes on other threads.
        /// </summary>
        [ThreadStatic]
        static bool disabled;
        Boolean Disabled { get => disabled; set => disabled = value; }

        //when CanWrite is false, we leave the serialization to Newtonsoft, when it's true,
        //Newtonsoft will leave the serialization to us.
        public override bool CanWrite => !Disabled;

        public override bool CanConvert(Type objectType) => typeof(ICustomProperties).IsAssignableFrom(objectType);

        /// <summary>
        /// Reads the json.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="objectType">Type of the object.</param>
        /// <param name="existingValue">The existing value.</param>
        /// <param name="serializer">The serializer.</param>
        /// <returns></returns>
        /// <exception cref="System.NullReferenceException">prop.CustomProperties is null</exception>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (existingValue == null)
            {
                // The non-public constructor is allowed, so the target type needs a parameterless
                // constructor, which may be private.
                existingValue = Activator.CreateInstance(objectType, true);
            }

            // For a null token the new or existing object is returned rather than null.
            if (reader.TokenType == JsonToken.Null)
            {
                return existingValue;
            }
            var prop = existingValue as ICustomProperties;

            if (prop.CustomProperties == null)
            {
                throw new NullReferenceException("prop.CustomProperties is null");
            }

            // Buffered into a JToken so it can be read twice: once to populate the object and once
            // to collect the "_" properties.
            var jo = JToken.Load(reader);

            //first we populate the object with the normal properties
            jo.Populate(prop);
            //then every property starting with "_" is added to the custom properties
            var j = jo as JObject;
            if (j != null)
            {
                foreach (var jsonProperty in j.Properties())
                {
                    // Properties named with "_" are also passed to Populate above; they are kept
                    // in CustomProperties as well as set on any member that matches.
                    if (jsonProperty.Name.StartsWith("_"))
                    {
                        prop.CustomProperties.AddOrReplace(jsonProperty.Name, jsonProperty.Value.ToObject<object>());
                    }              
                }
            }

            return prop;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            //we need to serialize the value Manually because, due to the _custom field,
            //we would need to write the json object after serializing the field.
            Disabled = true;
            JToken jo;
            try
            {
                jo = JToken.FromObject(value, serializer);
            }
            finally
            {
                // In a finally, so the converter is enabled again for this thread even if
                // FromObject throws.
                Disabled = false;
            }

            var j = jo as JObject;

            if(jo == null)
            {
                writer.WriteNull();
                return;
            }
            if (j == null)
            {
                // A value that does not serialize to an object is written as it is, with no custom
                // properties added.
                writer.WriteRaw(jo.ToCompactString());
                return;
            }

            var prop = (ICustomProperties)value;

            if (prop.CustomProperties == null)
            {
                throw new NullReferenceException("prop.CustomProperties is null");
            }

            foreach (var pair in prop.CustomProperties)
            {
                // Add throws if a custom key matches a property that is already on the object.
                j.Add(pair.Key, pair.Value != null ? JToken.FromObject(pair.Value): null);
            }
                
            writer.WriteRawValue(j.ToCompactString());
        }
    }
}
