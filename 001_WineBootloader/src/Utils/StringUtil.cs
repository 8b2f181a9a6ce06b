using System.Text.RegularExpressions;

namespace WineBootloader.Utils;

internal static class StringUtil
{
    public static string EnsureEndsWith(this string text, char end)
    {
        return text.EndsWith(end) ? text : text + end;
    }

    /// <summary>
    /// Matches a Windows file pattern: '*' stands for any run of characters, '?' for one
    /// character, and case is ignored.
    /// </summary>
    public static bool WildcardMatch(this string pattern, string text)
    {
        var regex = "^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
        return Regex.IsMatch(text, regex, RegexOptions.IgnoreCase | RegexOptions.Singleline);
    }
}
