/*
 * Converts between JSON text and plain .NET objects. JsonEncode walks a value recursively into one
 * StringBuilder and picks a form by its runtime type, while JsonDecode parses with
 * System.Text.Json and copies the element tree into Hashtable, ArrayList, string, double, bool and
 * null values. The two halves share no state, and a round trip does not keep types: any integer
 * comes back as a double and any list comes back as an ArrayList.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace JSONAdaptor.JSONParser
{
    /// <summary>
    /// Encodes dictionaries, lists, strings, numbers, bools and null as JSON, and decodes JSON
    /// objects to Hashtable, arrays to ArrayList and numbers to double. Invalid or empty input
    /// decodes to null.
    /// </summary>
    public static class SimpleJSON
    {
        public static string JsonEncode(object json)
        {
            StringBuilder builder = new StringBuilder();
            Encode(json, builder);
            return builder.ToString();
        }

        public static object JsonDecode(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            // Any parse failure gives null, as the JSON literal null does, so callers cannot tell
            // malformed text from a real null.
            try
            {
                // The document is disposed on leaving this block; Decode has already copied every
                // value into new objects by then.
                using (JsonDocument document = JsonDocument.Parse(json))
                {
                    return Decode(document.RootElement);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static void Encode(object value, StringBuilder builder)
        {
            if (value == null)
            {
                builder.Append("null");
            }
            else if (value is string || value is char || value is Enum || value is Guid || value is DateTime)
            {
                builder.Append(JsonSerializer.Serialize(Convert.ToString(value, CultureInfo.InvariantCulture)));
            }
            else if (value is bool)
            {
                builder.Append((bool)value ? "true" : "false");
            }
            else if (value is IDictionary)
            {
                builder.Append('{');
                bool first = true;
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    if (!first)
                    {
                        builder.Append(',');
                    }
                    first = false;
                    builder.Append(JsonSerializer.Serialize(Convert.ToString(entry.Key, CultureInfo.InvariantCulture)));
                    builder.Append(':');
                    Encode(entry.Value, builder);
                }
                builder.Append('}');
            }
            else if (value is IEnumerable)
            {
                builder.Append('[');
                bool first = true;
                foreach (object item in (IEnumerable)value)
                {
                    if (!first)
                    {
                        builder.Append(',');
                    }
                    first = false;
                    Encode(item, builder);
                }
                builder.Append(']');
            }
            else if (value is float || value is double || value is decimal)
            {
                double number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                builder.Append(double.IsNaN(number) || double.IsInfinity(number) ? "0" : number.ToString("R", CultureInfo.InvariantCulture));
            }
            else if (value is IConvertible)
            {
                builder.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            else
            {
                // Any other object is written as its ToString text, as a JSON string.
                builder.Append(JsonSerializer.Serialize(value.ToString()));
            }
        }

        private static object Decode(JsonElement element)
        {
            // Numbers always decode to double, so 42 gives 42.0. Null and Undefined fall to the
            // default case and give null.
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    Hashtable table = new Hashtable();
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        // A property name that repeats overwrites the earlier value, so the last
                        // one wins.
                        table[property.Name] = Decode(property.Value);
                    }
                    return table;
                case JsonValueKind.Array:
                    ArrayList list = new ArrayList();
                    foreach (JsonElement item in element.EnumerateArray())
                    {
                        list.Add(Decode(item));
                    }
                    return list;
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    return element.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }
    }
}
