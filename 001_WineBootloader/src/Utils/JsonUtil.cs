using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace WineBootloader.Utils;

internal static class JsonUtil
{
    /// <summary>
    /// Writes the pairs as one JSON object, in their order. Dates are written in round-trip
    /// form, every other value as a string.
    /// </summary>
    public static string Serialize(IEnumerable<KeyValuePair<string, object>> values)
    {
        return "{" + string.Join(",", values.Select(pair => Quote(pair.Key) + ":" + (pair.Value is null ? "null" : Quote(FormatValue(pair.Value))))) + "}";
    }

    /// <summary>
    /// Writes one "key : value" line per pair, the keys padded to the longest.
    /// </summary>
    public static void WriteAligned(this TextWriter writer, IEnumerable<KeyValuePair<string, object>> values)
    {
        var pairs = values.ToArray();
        var width = pairs.Select(pair => pair.Key.Length).DefaultIfEmpty(0).Max();
        foreach (var pair in pairs)
        {
            writer.WriteLine(pair.Key.PadRight(width) + " : " + FormatValue(pair.Value));
        }
    }

    private static string FormatValue(object value)
    {
        return value is DateTime date ? date.ToString("o", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    private static string Quote(string text)
    {
        var builder = new StringBuilder("\"");
        foreach (var c in text)
        {
            switch (c)
            {
                case '"': builder.Append("\\\""); break;
                case '\\': builder.Append("\\\\"); break;
                case '\n': builder.Append("\\n"); break;
                case '\r': builder.Append("\\r"); break;
                case '\t': builder.Append("\\t"); break;
                default:
                    if (c < ' ')
                        builder.Append("\\u").Append(((int)c).ToString("x4"));
                    else
                        builder.Append(c);
                    break;
            }
        }
        return builder.Append('"').ToString();
    }
}
