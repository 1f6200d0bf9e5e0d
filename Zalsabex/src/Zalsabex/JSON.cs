/*
 * Converts between JSON text and plain .NET values. On the way out it drives a Utf8JsonWriter
 * through the recursive Write, which picks a JSON form by runtime type. On the way in it walks a
 * JsonDocument through the recursive Read, which builds JDictionary and JList. Parse errors from
 * JsonDecode surface as JSONException, while FormatJson lets JsonException through unchanged.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using Zalsabex.JSONExtensions;

namespace Zalsabex
{
    /// <summary>
    /// JSON text to and from the library's values: objects are JDictionary, arrays JList, numbers
    /// int, long or double, and strings, bools and null as themselves. System.Text.Json does the
    /// parsing and writing.
    /// </summary>
    public static class JSON
    {
        /// <summary>
        /// Dictionary keys are written as text; enums are written by name.
        /// </summary>
        public static string JsonEncode(object value)
        {
            using (var ms = new MemoryStream())
            {
                using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                    Write(w, value);
                // The inner using has already disposed the writer by this point, which flushes its
                // buffered bytes into ms. Reading earlier could return truncated text.
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        static void Write(Utf8JsonWriter w, object value)
        {
            // The order of checks matters. A string is IEnumerable and would otherwise be written
            // as an array of chars, and a dictionary is IEnumerable and would otherwise be written
            // as a list of entries. Values that reach the final branch go through Convert.ToInt64:
            // a ulong above long.MaxValue overflows, and a type Convert cannot handle throws. A
            // decimal is written as a double and loses any digits beyond double precision.
            if (value == null)
                w.WriteNullValue();
            else if (value is string || value is Enum)
                w.WriteStringValue(value.ToString());
            else if (value is bool)
                w.WriteBooleanValue((bool)value);
            else if (value is IDictionary)
            {
                w.WriteStartObject();
                foreach (DictionaryEntry e in (IDictionary)value)
                {
                    // Keys are written as invariant text, so an int key 5 becomes the property
                    // "5".
                    w.WritePropertyName(Convert.ToString(e.Key, CultureInfo.InvariantCulture));
                    Write(w, e.Value);
                }
                w.WriteEndObject();
            }
            else if (value is IEnumerable)
            {
                w.WriteStartArray();
                foreach (var x in (IEnumerable)value)
                    Write(w, x);
                w.WriteEndArray();
            }
            else if (value is float || value is double || value is decimal)
                w.WriteNumberValue(Convert.ToDouble(value, CultureInfo.InvariantCulture));
            else
                w.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Text that is not JSON throws JSONException.
        /// </summary>
        public static object JsonDecode(string json)
        {
            try
            {
                // Read copies every value into new objects, so nothing it returns refers to the
                // document after it is disposed.
                using (var doc = JsonDocument.Parse(json))
                    return Read(doc.RootElement);
            }
            catch (JsonException e)
            {
                // Only JsonException is converted. A null argument throws ArgumentNullException,
                // which passes through as it is.
                throw new JSONException(e.Message);
            }
        }

        static object Read(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var d = new JDictionary();
                    foreach (var p in e.EnumerateObject())
                        d[p.Name] = Read(p.Value);
                    return d;
                case JsonValueKind.Array:
                    var l = new JList();
                    foreach (var x in e.EnumerateArray())
                        l.Add(Read(x));
                    return l;
                case JsonValueKind.String:
                    return e.GetString();
                case JsonValueKind.Number:
                    int i;
                    long n;
                    // The smallest type that fits wins: 7 becomes an int, 3000000000 a long, and
                    // 1.0 or 2.5 a double, because the integer reads refuse a fraction.
                    if (e.TryGetInt32(out i)) return i;
                    if (e.TryGetInt64(out n)) return n;
                    return e.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    // JSON null, and any other kind, becomes null.
                    return null;
            }
        }

        /// <summary>
        /// The same JSON, indented.
        /// </summary>
        public static string FormatJson(string json)
        {
            // There is no catch here, so text that is not JSON throws JsonException rather than
            // JSONException.
            using (var doc = JsonDocument.Parse(json))
                return JsonSerializer.Serialize(doc.RootElement, new JsonSerializerOptions { WriteIndented = true });
        }
    }
}
