/*
 * Typed readers for the JDictionary objects that JSON.JsonDecode builds. Every public method finds
 * the key through TryGet, which refuses anything that is not a JDictionary. It then checks the
 * value's runtime type with As or Number. Missing keys and wrong kinds raise JSONException naming
 * the key, so callers need to catch only one exception type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Zalsabex.JSONExtensions
{
    /// <summary>
    /// Reads values out of a decoded JSON object. The Get forms throw JSONException when the key is
    /// missing or holds the wrong kind of value; the GetOpt forms give null for a missing key.
    /// </summary>
    public static class JSONExtensions
    {
        static bool TryGet(object o, string key, out object value)
        {
            var d = o as JDictionary;
            // This throws even for the Opt readers when o is null or not an object.
            if (d == null) throw new JSONException("not an object, reading '" + key + "'");
            return d.TryGetValue(key, out value);
        }

        static object Get(object o, string key)
        {
            object value;
            if (!TryGet(o, key, out value)) throw new JSONException("missing value '" + key + "'");
            return value;
        }

        static T As<T>(object value, string key)
        {
            // Only an exact runtime type passes, so a null value fails every As call, and As<bool>
            // rejects the number 1.
            if (value is T) return (T)value;
            throw new JSONException("value '" + key + "' is not a " + typeof(T).Name);
        }

        static double Number(object value, string key)
        {
            // Accepts each number type that JSON.Read produces. GetInt then casts, so 2.7 becomes
            // 2.
            if (value is int || value is long || value is double) return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            throw new JSONException("value '" + key + "' is not a number");
        }

        public static object GetObject(this object o, string key) { return Get(o, key); }

        public static object GetOptObject(this object o, string key)
        {
            object value;
            return TryGet(o, key, out value) ? value : null;
        }

        public static string GetString(this object o, string key)
        {
            var value = Get(o, key);
            // A key that is present with a null value gives null here instead of throwing. GetBool
            // and GetInt throw in that case, because null fails their type checks.
            return value == null ? null : As<string>(value, key);
        }

        public static string GetOptString(this object o, string key)
        {
            var value = o.GetOptObject(key);
            return value == null ? null : As<string>(value, key);
        }

        public static bool GetBool(this object o, string key) { return As<bool>(Get(o, key), key); }

        public static bool? GetOptBool(this object o, string key)
        {
            var value = o.GetOptObject(key);
            // A key holding null reads as absent, the same as a missing key.
            return value == null ? (bool?)null : As<bool>(value, key);
        }

        public static int GetInt(this object o, string key) { return (int)Number(Get(o, key), key); }

        public static int? GetOptInt(this object o, string key)
        {
            var value = o.GetOptObject(key);
            return value == null ? (int?)null : (int)Number(value, key);
        }

        public static double GetDouble(this object o, string key) { return Number(Get(o, key), key); }

        public static JList GetList(this object o, string key) { return As<JList>(Get(o, key), key); }

        public static JList GetListOrEmpty(this object o, string key)
        {
            var value = o.GetOptObject(key);
            // A missing or null key gives a fresh empty list, never one shared with other callers.
            return value == null ? new JList() : As<JList>(value, key);
        }

        public static IList<string> GetStringList(this object o, string key)
        {
            // Every element must be a string. A null or non-string element throws JSONException
            // naming the list's key.
            return o.GetList(key).Select(x => As<string>(x, key)).ToList();
        }

        /// <summary>
        /// A missing key throws, and so does a null value.
        /// </summary>
        public static JDictionary GetJDictionary(this object o, string key) { return As<JDictionary>(Get(o, key), key); }
    }
}
