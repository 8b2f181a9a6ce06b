/*
 * Holds registry helpers that only act under Wine or scan the classes root. One rewrites selected
 * string values in place with environment variables expanded into paths. The other yields file
 * extensions whose default class is a "Pelrivia" class with an open command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace WineBootloader.Utils
{
    static class RegistryUtil
    {
        /// <summary>
        /// Does nothing outside Wine. Each listed value under each listed subkey of the root is
        /// expanded and written back. A failure is logged rather than thrown, so the remaining
        /// values are still processed.
        /// </summary>
        public static void ExpandEnvironmentVariables(RegistryKey rootKey, IEnumerable<string> subKeyNames, IEnumerable<string> valueNames)
        {
            if(!OsUtil.IsWine())
            {
                return;
            }

            foreach(var subKeyName in subKeyNames)
            {
                // The key is opened writable because values are rewritten in place; subkeys that
                // do not exist are skipped.
                using var subKey = rootKey.OpenSubKey(subKeyName, true);
                if(subKey is null)
                {
                    continue;
                }

                foreach(var valueName in valueNames)
                {
                    //// Unfortunately Microsoft.Win32.Registry does not support managing REG_EXPAND_SZ, so we have to modify the values ourselves

                    if(subKey.GetValue(valueName) is string value)
                    {
                        // Writing a string value back stores it as a plain string, so the expanded
                        // path replaces the original text.
                        var pathMappedValue = WineUtil.ExpandEnvironmentVariablesInPath(value);
                        try
                        {
                            subKey.SetValue(valueName, pathMappedValue);
                            Log.Logger.Debug($"Set {subKeyName}/{valueName} to {pathMappedValue}");
                        }
                        catch(Exception e)
                        {
                            Log.Logger.Error(e, $"Failed to set {subKeyName}/{valueName} to {pathMappedValue}");
                        }
                    }
                    else
                    {
                        // A missing value also lands here, because `GetValue` then returns null.
                        Log.Logger.Error($"Unexpected {subKeyName}/{valueName} value type, will not expand");
                    }
                }
            }
        }

        /// <summary>
        /// Lists extensions whose default value names a class key starting with "Pelrivia" that has
        /// a non-empty open command. The sequence is lazy, so the registry is read while it is
        /// enumerated.
        /// </summary>
        public static IEnumerable<(string FileOwnerFull, string ExecuteCommand, string FileType)> EnumerateFileAssociations()
        {
            var allSubkeys = Registry.ClassesRoot.GetSubKeyNames();
            // Registry key names ignore case, and some registries (Mono's) hand them back in
            // lower case.
            var pelriviaFileAssociations = allSubkeys.Where(n => n.StartsWith("Pelrivia", StringComparison.OrdinalIgnoreCase)).ToArray();

            // Only keys starting with a dot are treated as file extensions.
            foreach(var extension in allSubkeys.Where(s => s.StartsWith(".")))
            {
                using var associationKey = Registry.ClassesRoot.OpenSubKey(extension);
                if(associationKey is null)
                {
                    continue;
                }

                var associationValue = associationKey.GetValue("") as string;
                // An extension without a string default value, or with one naming no "Pelrivia"
                // class, is skipped.
                if(!pelriviaFileAssociations.Contains(associationValue, StringComparer.OrdinalIgnoreCase))
                {
                    continue;
                }

                using var commandKey = Registry.ClassesRoot.OpenSubKey($@"{associationValue}\shell\open\command");
                if(commandKey is null)
                {
                    continue;
                }

                var commandValue = commandKey.GetValue("") as string;
                if(string.IsNullOrEmpty(commandValue))
                {
                    continue;
                }

                Log.Logger.Debug($"Found association {extension} -> {commandValue}");
                // The class name is yielded as stored under the extension, which may differ in
                // case from the class key itself.
                yield return (extension, commandValue, associationValue);
            }
        }
    }
}
