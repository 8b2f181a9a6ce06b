/*
 * Keeps Wine file associations in step with the apps configured here, handing each operation to
 * the Linux or macOS implementation picked by OsUtil.DetermineOs on every call. UpdateAsync finds
 * the shortcut target of each app and matches those executables against registry file associations
 * by looking for the executable's name in the open command. It groups the matches per executable,
 * adds unmatched executables with no extension list, and passes the combined list to the platform
 * updater. Each public method catches and logs every exception instead of throwing. On an OS type
 * other than Linux or macOS Wine, each method does nothing.
 */
#region Using Directives

using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using WineBootloader.Utils;
using WineBootloader.Utils.Ini;

#endregion

namespace WineBootloader
{
    internal static class WineFileAssociations
    {
        #region Properties

        /// <summary>
        /// True only under Wine on Linux or macOS.
        /// </summary>
        public static bool IsAvailable => OsUtil.DetermineOs() == OsType.LinuxWine || OsUtil.DetermineOs() == OsType.MacWine;

        /// <summary>
        /// The userApplicationsDir flag reaches only the macOS updater.
        /// </summary>
        public static bool IsUserApplicationsDirArgRelevant => OsUtil.DetermineOs() == OsType.MacWine;

        #endregion

        #region Methods: Public

        public static Task UpdateAsync(IniFile config, bool userOutput = false, bool userApplicationsDir = false, CancellationToken cancel = default)
        {
            // Reduces each configured app to its well-known id and description for the overload
            // below.
            return UpdateAsync(IniFileUtil.EnumerateApps(config).Select(t => (t.wellKnownAppId, t.description)), userOutput, userApplicationsDir, cancel);
        }

        public static async Task UpdateAsync(
            System.Collections.Generic.IEnumerable<(string AppId, string AppDescription)> apps,
            bool userOutput = false,
            bool userApplicationsDir = false,
            CancellationToken cancel = default)
        {
            // Cancellation exceptions are also caught and logged here, so the returned task
            // completes without a fault.
            try
            {
                // ToArray runs FindAppShortcut once per app, and apps with a null or empty
                // shortcut path are dropped. For example, a shortcut path of C:\Apps\Tool.exe
                // gives the bare name Tool.
                var exes = apps
                           .Select(t =>
                           {
                               ShortcutUtil.FindAppShortcut(t.AppDescription, out var pathFound);
                               return (t.AppId, t.AppDescription, pathFound);
                           })
                           .Where(t => !string.IsNullOrEmpty(t.pathFound))
                           .Select(t =>
                           {
                               Log.Logger.Debug($"Found app {t.pathFound}");

                               return new FileAssociationExe(t.AppId, t.AppDescription, t.pathFound, Path.GetFileNameWithoutExtension(t.pathFound));
                           })
                           .ToArray();

                // Returning here skips reading the registry, and neither platform updater is
                // called.
                if (exes.Length == 0)
                {
                    Log.Logger.Debug("No app found");
                    return;
                }

                // This query is lazy, so the registry read and regex matching run again each time
                // it is enumerated. That happens once per executable in the All check below, and
                // again when the platform updater reads the result. The match is case-sensitive.
                // With the bare name Tool, the command "C:\Apps\Tool.exe" "%1" matches through the
                // backslash, .exe and the quote, while C:\Apps\MyTool.exe does not.
                var associationsFiltered = RegistryUtil.EnumerateFileAssociations()
                                                       .Select(association =>
                                                       {
                                                           // The first exe whose bare name stands in the command
                                                           // as a file name (after a separator or quote, before
                                                           // its extension, a quote or a space) wins.
                                                           var exe = exes.FirstOrDefault(exe => Regex.IsMatch(association.ExecuteCommand, $@"(^|[\\/""]){Regex.Escape(exe.NameWithoutExt)}(\.\w+)?([""\s]|$)"));
                                                           // FirstOrDefault on this struct yields a default
                                                           // with a null FullPath when no executable matches.
                                                           // Returning a default tuple marks the association
                                                           // for the Where filter below.
                                                           if (exe.FullPath == null)
                                                               return default;

                                                           // Drops the first character of FileOwnerFull. An
                                                           // empty FileOwnerFull makes Substring throw, and the
                                                           // outer catch logs it.
                                                           return (exe, FileOwner: association.FileOwnerFull.Substring(1),
                                                               association.FileType);
                                                       })
                                                       .Where(t => t != default((FileAssociationExe exe, string FileOwner, string FileType)))
                                                       .GroupBy(t => t.exe.FullPath)
                                                       .Select(g => new FileAssociationApp(Exe: g.First().exe, Exts: g.Select(t => (t.FileOwner, t.FileType))
                                                                                                                       .ToArray()));

                // Executables whose AppId appears in no matched group still go to the updater,
                // with Exts left null.
                var appsWithoutAssociations = exes.Where(exe => associationsFiltered.All(association => association.Exe.AppId != exe.AppId))
                                         .Select(exe => new FileAssociationApp(Exe: exe));

                // Apps with associations come first, followed by the apps without any.
                var extsAndExes = associationsFiltered.Concat(appsWithoutAssociations);

                switch (OsUtil.DetermineOs())
                {
                    case OsType.LinuxWine:
                        await WineFileAssociationsLinux.UpdateAsync(extsAndExes, userOutput, cancel).ConfigureAwait(false);
                        break;

                    case OsType.MacWine:
                        await WineFileAssociationsOsx.UpdateAsync(extsAndExes, userOutput, userApplicationsDir, cancel).ConfigureAwait(false);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Failed");
            }
        }

        /// <summary>
        /// Linux removes by app id, while macOS removes by description.
        /// </summary>
        public static async Task RemoveAsync(string appId, string appDescription, bool userOutput = false, CancellationToken cancel = default)
        {
            try
            {
                switch (OsUtil.DetermineOs())
                {
                    case OsType.LinuxWine:
                        await WineFileAssociationsLinux.RemoveAsync(appId, userOutput, cancel).ConfigureAwait(false);
                        break;

                    case OsType.MacWine:
                        await WineFileAssociationsOsx.RemoveAsync(appDescription, userOutput, cancel).ConfigureAwait(false);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Failed");
            }
        }

        /// <summary>
        /// The config is only passed on to the macOS cleanup.
        /// </summary>
        public static async Task CleanupAsync(IniFile config, bool userOutput = false, CancellationToken cancel = default)
        {
            try
            {
                switch (OsUtil.DetermineOs())
                {
                    case OsType.LinuxWine:
                        await WineFileAssociationsLinux.CleanupAsync(cancel, userOutput).ConfigureAwait(false);
                        break;

                    case OsType.MacWine:
                        await WineFileAssociationsOsx.CleanupAsync(config, cancel, userOutput).ConfigureAwait(false);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Failed");
            }
        }

        public static bool AreAssociationsCreated(string appId, string appDescription)
        {
            try
            {
                switch (OsUtil.DetermineOs())
                {
                    case OsType.LinuxWine:
                        return WineFileAssociationsLinux.AreAssociationsCreated(appId);

                    case OsType.MacWine:
                        return WineFileAssociationsOsx.AreAssociationsCreated(appId, appDescription);
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Failed");
            }

            // Reached after a logged exception or on any other OS type.
            return false;
        }

        #endregion
    }
}
