using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace WineBootloader.Utils;

/// <summary>
/// Finds the shortcut an installer made for an application, by its description.
/// </summary>
internal static class ShortcutUtil
{
    /// <summary>
    /// A version such as "2024-2.9001": numbers joined by '-' or '.'.
    /// </summary>
    private const string VersionPattern = @"\d{1,18}(?:[-.]\d{1,18})*";

    /// <summary>
    /// A name that ends in a version, after a space or in parentheses.
    /// </summary>
    private static readonly Regex VersionedName = new($@"^(?<name>.*?) (?:(?<version>{VersionPattern})|\((?<version>{VersionPattern})\))$");

    /// <summary>
    /// Shortcut paths may be Windows or native ones.
    /// </summary>
    private static readonly char[] PathSeparators = { '\\', '/' };

    public static bool FindAppShortcut(string description, out string target)
    {
        return FindAppShortcut(description, out target, out _, out _);
    }

    public static bool FindAppShortcut(string description, out string target, out string targetDescription, out string shortcut)
    {
        return FindAppShortcut(description, EnumerateShortcuts(), ResolveShortcut, out target, out targetDescription, out shortcut);
    }

    /// <summary>
    /// Picks the best match of OrderMatches among the shortcuts. A shortcut whose target cannot be
    /// resolved is no match.
    /// </summary>
    public static bool FindAppShortcut(string description, IEnumerable<string> shortcuts, Func<string, string> resolver, out string target, out string targetDescription, out string shortcut)
    {
        var names = shortcuts.Select(path => (path, name: Path.GetFileNameWithoutExtension(path.Substring(path.LastIndexOfAny(PathSeparators) + 1))));

        foreach (var (path, name) in OrderMatches(description, names, t => t.name))
        {
            var resolved = resolver(path);
            if (string.IsNullOrEmpty(resolved))
                continue;

            target = resolved;
            targetDescription = name;
            shortcut = path;
            return true;
        }

        target = null!;
        targetDescription = null!;
        shortcut = null!;
        return false;
    }

    /// <summary>
    /// The items named as the description, or as the description followed by a version; a
    /// description that ends in a version also matches the longer versions that start with it.
    /// The exact name comes first, then the highest version.
    /// </summary>
    public static IEnumerable<T> OrderMatches<T>(string description, IEnumerable<T> items, Func<T, string> getName)
    {
        return items
            .Select(item => (item, version: MatchName(description, getName(item))))
            .Where(t => t.version != null)
            .OrderByDescending(t => t.version!.Length == 0)
            .ThenByDescending(t => t.version, VersionComparer.Instance)
            .Select(t => t.item);
    }

    /// <summary>
    /// Returns the name's version components when it matches the description (none for the
    /// exact name), or null when it does not match.
    /// </summary>
    private static long[]? MatchName(string description, string name)
    {
        if (string.Equals(description, name, StringComparison.OrdinalIgnoreCase))
            return Array.Empty<long>();

        var versioned = VersionedName.Match(name);
        if (!versioned.Success)
            return null;

        var version = ParseVersion(versioned.Groups["version"].Value);
        if (string.Equals(description, versioned.Groups["name"].Value, StringComparison.OrdinalIgnoreCase))
            return version;

        // A description ending in a (partial) version matches the versions that start with it,
        // written the same way.
        var described = VersionedName.Match(description);
        if (!described.Success
            || !string.Equals(described.Groups["name"].Value, versioned.Groups["name"].Value, StringComparison.OrdinalIgnoreCase)
            || description.EndsWith(')') != name.EndsWith(')'))
            return null;

        var prefix = ParseVersion(described.Groups["version"].Value);
        return prefix.Length <= version.Length && prefix.SequenceEqual(version.Take(prefix.Length)) ? version : null;
    }

    private static long[] ParseVersion(string version)
    {
        return version.Split('-', '.').Select(long.Parse).ToArray();
    }

    /// <summary>
    /// The shortcuts of the program groups beside the app's own, when its shortcut lies in a
    /// program group.
    /// </summary>
    public static IEnumerable<(string description, string pathToShortcut)> EnumerateAppRelatedShortcuts(string description)
    {
        if (!FindAppShortcut(description, out _, out _, out var appShortcut))
            yield break;

        var folder = Path.GetDirectoryName(appShortcut)!;
        if (EnumerateShortcutFolders().Any(root => PathUtil.EnsureEndsWithSeparator(root) == PathUtil.EnsureEndsWithSeparator(folder)))
            yield break;

        foreach (var shortcut in Directory.EnumerateFiles(folder, "*.lnk").Where(s => s != appShortcut))
            yield return (Path.GetFileNameWithoutExtension(shortcut), shortcut);
    }

    /// <summary>
    /// The folders SetupSpecialFolders prepares for installers' shortcuts.
    /// </summary>
    private static IEnumerable<string> EnumerateShortcutFolders()
    {
        return new[] { Environment.SpecialFolder.CommonStartMenu, Environment.SpecialFolder.StartMenu, Environment.SpecialFolder.DesktopDirectory }
            .Select(folder => Environment.GetFolderPath(folder, Environment.SpecialFolderOption.DoNotVerify))
            .Where(path => !string.IsNullOrEmpty(path) && Directory.Exists(path));
    }

    private static IEnumerable<string> EnumerateShortcuts()
    {
        return EnumerateShortcutFolders().SelectMany(folder => Directory.EnumerateFiles(folder, "*.lnk", SearchOption.AllDirectories));
    }

    /// <summary>
    /// The target of an advertised Windows Installer shortcut, or else the path found in the
    /// shortcut's text, in the form this process opens.
    /// </summary>
    private static string ResolveShortcut(string shortcut)
    {
        try
        {
            var path = MsiShortcutUtil.ParseShortcut(shortcut);
            if (string.IsNullOrEmpty(path))
                path = MsiShortcutUtil.ParseRawText(File.ReadAllText(shortcut));

            return string.IsNullOrEmpty(path) ? "" : WineUtil.FromNativePath(WineUtil.ToNativePath(path));
        }
        catch (Exception e)
        {
            Log.Logger.Debug(e, $"Failed to read shortcut {shortcut}");
            return "";
        }
    }

    private class VersionComparer : IComparer<long[]?>
    {
        public static readonly VersionComparer Instance = new();

        public int Compare(long[]? x, long[]? y)
        {
            for (var i = 0; i < Math.Min(x!.Length, y!.Length); i++)
            {
                if (x[i] != y[i])
                    return x[i].CompareTo(y[i]);
            }
            return x.Length.CompareTo(y.Length);
        }
    }
}
