/*
 * Holds free named fields whose values may come back from JSON as a different type than was
 * stored. Each Get looks up the key and passes the value through Convert. Convert returns the
 * value as it is when it already has the asked type, gives the default for null, and otherwise
 * converts it through a JToken, falling back to the default on any failure.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Ixtarex.Util;

namespace Ixtarex.OnlinePlatform
{
    /// <summary>
    /// Free custom fields by name. Values read back from JSON may come as long, double, JToken...;
    /// Get converts them to the type asked for.
    /// </summary>
    public class CustomProperties : Dictionary<string, object>
    {
        public CustomProperties()
        {
        }

        public CustomProperties(IDictionary<string, object> values) : base(values)
        {
        }

        public void AddOrReplace(string key, object value)
        {
            this[key] = value;
        }

        public bool AddIfNotExists(string key, object value)
        {
            // Dictionary.TryAdd returns false and keeps the old value when the key is already
            // present.
            return TryAdd(key, value);
        }

        public T Get<T>(string key, T defaultValue) where T : struct
        {
            return TryGetValue(key, out object value) ? Convert<T>(value, defaultValue) : defaultValue;
        }

        /// <summary>
        /// The trailing optional parameter only makes this signature differ from the struct
        /// overload, since constraints alone cannot tell C# overloads apart.
        /// </summary>
        public T Get<T>(string key, T defaultValue, RequireClass<T> _ = null) where T : class
        {
            return TryGetValue(key, out object value) ? Convert<T>(value, defaultValue) : defaultValue;
        }

        public void ForEach(Action<KeyValuePair<string, object>> action)
        {
            foreach (var pair in this)
            {
                action(pair);
            }
        }

        /// <summary>
        /// For example, a stored long 5 asked for as int is not an int, so
        /// JToken.FromObject(5L).ToObject&lt;int&gt;() gives 5; text "abc" asked for as int throws
        /// and gives defaultValue.
        /// </summary>
        static T Convert<T>(object value, T defaultValue)
        {
            if (value is T typed)
            {
                return typed;
            }
            if (value == null)
            {
                return defaultValue;
            }
            try
            {
                return (value as JToken ?? JToken.FromObject(value)).ToObject<T>();
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
    }
}
