/*
 * Typed getters on the Cloud JSON type that first require the key to exist and then convert or
 * type-check its value. They throw ArgumentException naming the key when it is missing, when
 * GetString finds a non-string or when GetJSON finds a non-object. The description classes rely on
 * these exceptions to reject incomplete server data.
 */
using System;
using UnityEngine.Cloud;

namespace UnityEngine.Advertisements
{
    internal static class JsonExtensions
    {
        public static int GetInt(this JSON json, string key)
        {
            json.CheckExists(key);
            return json.ToInt(key);
        }

        public static float GetFloat(this JSON json, string key)
        {
            json.CheckExists(key);
            return json.ToFloat(key);
        }

        public static string GetString(this JSON json, string key)
        {
            json.CheckExists(key);
            object rawValue;
            json.TryGetValue(key, out rawValue);
            // Only an actual string passes; a number stored under the key is rejected.
            string sValue = rawValue as string;
            if (sValue == null)
            {
                throw new ArgumentException("field " + key + " was not a string");
            }

            return sValue;
        }

        public static JSON GetJSON(this JSON json, string key)
        {
            json.CheckExists(key);
            object rawValue;
            json.TryGetValue(key, out rawValue);
            JSON jsonValue = rawValue as JSON;
            if (jsonValue == null)
            {
                throw new ArgumentException("field " + key + " did not contain json");
            }

            return jsonValue;
        }
        
        public static TEnum GetEnum<TEnum>(this JSON json, string key) where TEnum : struct
        {
            json.CheckExists(key);
            string enumAsString = json.ToString(key);
            // Matching ignores case; a value that names no member makes Enum.Parse throw
            // ArgumentException.
            return (TEnum)Enum.Parse(typeof(TEnum), enumAsString, true);
        }
        
        public static void CheckExists(this JSON json, string key)
        {
            if (!json.ContainsKey(key))
            {
                throw new ArgumentException("key: " + key + " not found");
            }
        }
    }
}
