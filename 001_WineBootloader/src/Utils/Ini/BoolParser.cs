/*
 * Converts booleans to and from text: the table accepts true/false, yes/no, on/off and 1/0 using
 * IniFile's comparer.
 */
using System;
using System.Collections.Generic;
namespace WineBootloader.Utils.Ini
{
    internal static class BoolParser
    {
        private static readonly Dictionary<string, bool> BoolStringLookup = new Dictionary<string, bool>(IniFile.StringComparer)
        {
            ["true"] = true,
            ["false"] = false,
            ["yes"] = true,
            ["no"] = false,
            ["on"] = true,
            ["off"] = false,
            ["1"] = true,
            ["0"] = false,
        };
        public static string ToString(bool value)
        {
            return value ? "true" : "false";
        }
        public static bool TryParse(string? s, out bool value)
        {
            if (s == null) { value = false; return false; }
            if (BoolStringLookup.TryGetValue(s, out value)) return true;
            // Integers outside the table still parse, with any nonzero value being true, so "2" or
            // "-5" gives true.
            if (int.TryParse(s, out int intValue)) { value = intValue != 0; return true; }
            value = false;
            return false;
        }
    }
}
