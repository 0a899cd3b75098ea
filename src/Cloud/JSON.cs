/*
 * Converts between Newtonsoft token trees and plain values. FromToken turns objects into JSON,
 * arrays into object[] and leaves into their raw value (string, long, double, bool or null), and
 * ToToken walks back the same way for serialized. The typed getters cast or convert what is stored
 * and throw on a missing key or a wrong type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace UnityEngine.Cloud
{
    /// <summary>
    /// A JSON object as named fields. Nested objects are JSON, arrays are object[] or JSON[], and
    /// numbers are read with ToInt and ToFloat.
    /// </summary>
    internal class JSON
    {
        public JSON()
        {
            fields = new Dictionary<string, object>();
        }

        public Dictionary<string, object> fields { get; private set; }

        public object this[string key]
        {
            get { return fields[key]; }
            set { fields[key] = value; }
        }

        public string serialized
        {
            get { return ToToken(this).ToString(Newtonsoft.Json.Formatting.None); }
        }

        /// <summary>
        /// Reads JSON text whose top is an object.
        /// </summary>
        public static JSON Parse(string text)
        {
            // A top that is an array or a scalar makes this cast throw, and malformed text throws
            // from JToken.Parse.
            return (JSON)FromToken(JToken.Parse(text));
        }

        public override string ToString()
        {
            return serialized;
        }

        public bool ContainsKey(string key)
        {
            return fields.ContainsKey(key);
        }

        public bool TryGetValue(string key, out object value)
        {
            return fields.TryGetValue(key, out value);
        }

        public int ToInt(string key)
        {
            // Convert copes with the long or double that parsing leaves: 140L gives 140, 2.5
            // rounds to even and gives 2, and a value beyond int range throws OverflowException.
            return Convert.ToInt32(fields[key]);
        }

        public float ToFloat(string key)
        {
            return Convert.ToSingle(fields[key]);
        }

        public string ToString(string key)
        {
            return (string)fields[key];
        }

        public JSON ToJSON(string key)
        {
            return (JSON)fields[key];
        }

        /// <summary>
        /// Items are cast, not converted, so ToArray&lt;JSON&gt; works on an array of objects, but
        /// ToArray&lt;int&gt; on parsed numbers throws because they are boxed longs.
        /// </summary>
        public T[] ToArray<T>(string key)
        {
            var items = new List<T>();
            foreach (object item in (IList)fields[key])
            {
                items.Add((T)item);
            }
            return items.ToArray();
        }

        private static object FromToken(JToken token)
        {
            var jObject = token as JObject;
            if (jObject != null)
            {
                var json = new JSON();
                foreach (JProperty property in jObject.Properties())
                {
                    json.fields[property.Name] = FromToken(property.Value);
                }
                return json;
            }
            var jArray = token as JArray;
            if (jArray != null)
            {
                var items = new List<object>();
                foreach (JToken item in jArray)
                {
                    items.Add(FromToken(item));
                }
                return items.ToArray();
            }
            // A JSON null gives null here, so such a key exists: ContainsKey is true and ToString
            // returns null.
            return ((JValue)token).Value;
        }

        private static JToken ToToken(object value)
        {
            var json = value as JSON;
            if (json != null)
            {
                var jObject = new JObject();
                foreach (KeyValuePair<string, object> field in json.fields)
                {
                    jObject[field.Key] = ToToken(field.Value);
                }
                return jObject;
            }
            var list = value as IList;
            if (list != null)
            {
                var jArray = new JArray();
                foreach (object item in list)
                {
                    jArray.Add(ToToken(item));
                }
                return jArray;
            }
            // Any other value goes to JValue, which throws ArgumentException for a type it cannot
            // hold, such as an anonymous object or a dictionary.
            return new JValue(value);
        }
    }
}
