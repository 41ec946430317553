/*
 * Keeps request parameters as an ordered list of pairs and finds keys by a linear search. Setting
 * through the indexer replaces a pair where it stands or appends a new one. Add throws on a
 * duplicate key, while TryAdd returns false. ToStrings drops null values and formats the others
 * through ToText. ToQueryString and ToString both build on ToStrings, and ToString masks secret
 * keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ixtarex.Http
{
    /// <summary>
    /// Named request parameters in the order they were added. A null value is kept but never sent.
    /// Values are sent as text: strings as they are, booleans as "true"/"false", numbers in
    /// invariant culture, anything else as compact JSON.
    /// </summary>
    public class RequestParameters : IEnumerable<KeyValuePair<string, object>>
    {
        /// <summary>
        /// A list rather than a dictionary keeps the insertion order, which becomes the order in
        /// the query string and the form body.
        /// </summary>
        readonly List<KeyValuePair<string, object>> items = new List<KeyValuePair<string, object>>();

        public int Count => items.Count;

        public object this[string key]
        {
            get
            {
                int index = IndexOf(key);
                // A missing key and a key whose value is null both read as null; ContainsKey tells
                // them apart.
                return index >= 0 ? items[index].Value : null;
            }
            set
            {
                int index = IndexOf(key);
                if (index >= 0)
                {
                    // Replacing at the same index keeps the parameter's original position in the
                    // output.
                    items[index] = new KeyValuePair<string, object>(key, value);
                }
                else
                {
                    items.Add(new KeyValuePair<string, object>(key, value));
                }
            }
        }

        public void Add(string key, object value)
        {
            if (IndexOf(key) >= 0)
            {
                throw new ArgumentException($"Parameter {key} already added");
            }
            items.Add(new KeyValuePair<string, object>(key, value));
        }

        public bool TryAdd(string key, object value)
        {
            if (IndexOf(key) >= 0)
            {
                return false;
            }
            items.Add(new KeyValuePair<string, object>(key, value));
            return true;
        }

        public bool ContainsKey(string key) => IndexOf(key) >= 0;

        public bool Remove(string key)
        {
            int index = IndexOf(key);
            if (index < 0)
            {
                return false;
            }
            items.RemoveAt(index);
            return true;
        }

        /// <summary>
        /// The parameters that have a value, each as (name, text).
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> ToStrings()
        {
            // Because null values are filtered here, a parameter set to null still counts and
            // enumerates but is never sent.
            return items.Where(p => p.Value != null).Select(p => new KeyValuePair<string, string>(p.Key, ToText(p.Value)));
        }

        /// <summary>
        /// "a=1&amp;b=x%20y", url-encoded, without the leading "?".
        /// </summary>
        public string ToQueryString()
        {
            // For example, a = 1, c = true and d = null give "a=1&c=true", with d dropped.
            return string.Join("&", ToStrings().Select(p => WebUtility.UrlEncode(p.Key) + "=" + WebUtility.UrlEncode(p.Value)));
        }

        public static string ToText(object value)
        {
            switch (value)
            {
                case null: return null;
                case string s: return s;
                case bool b: return b ? "true" : "false";
                // A string JValue is matched before JToken, or it would come out with JSON quotes
                // ("\"x\"" instead of "x").
                case JValue v when v.Type == JTokenType.String: return (string)v;
                case JToken t: return t.ToString(Formatting.None);
                // Enums come before the IFormattable case, so they are sent by name.
                case Enum e: return e.ToString();
                // The primitive-or-decimal test limits invariant formatting to numbers and similar
                // values, so 1.5 gives "1.5" even in a culture that writes "1,5"; DateTime falls
                // through to the round-trip "o" format.
                case IFormattable f when value.GetType().IsPrimitive || value is decimal: return f.ToString(null, CultureInfo.InvariantCulture);
                case DateTime d: return d.ToString("o", CultureInfo.InvariantCulture);
            }
            // Anything else goes out as JSON, e.g. int[] {1, 2} gives "[1,2]".
            return JsonConvert.SerializeObject(value);
        }

        /// <summary>
        /// The sent parameters for logs; access tokens and passwords are masked.
        /// </summary>
        public override string ToString()
        {
            // Masking happens only here, so the real values are still sent.
            return "{" + string.Join(", ", ToStrings().Select(p => p.Key + "=" + (IsSecret(p.Key) ? "***" : p.Value))) + "}";
        }

        static bool IsSecret(string key) => key == "access_token" || key.EndsWith("password");

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        int IndexOf(string key)
        {
            for (int i = 0; i < items.Count; i++)
            {
                // Keys are compared with ordinal ==, so "Selector" and "selector" are separate
                // parameters.
                if (items[i].Key == key)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
