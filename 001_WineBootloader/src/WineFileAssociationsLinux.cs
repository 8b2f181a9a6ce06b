/*
 * Registers executables as Linux desktop applications using freedesktop conventions. For each app
 * it writes a bash launcher into the local bin directory, a .desktop entry, hicolor icons taken
 * from the executable, a shared-mime-info package for its extensions, and default-handler lines in
 * mimeapps.list. UpdateAsync creates these files, RemoveAsync deletes them for one app id, and
 * CleanupAsync deletes them for every id through wildcard patterns. All three finish with
 * RefreshAsync so the desktop caches pick up the change. The static directories are native paths;
 * each step converts them with WineUtil.FromNativePath before touching files and back with
 * ToNativePath for messages and shell commands.
 */
using System;
using System.Collections.Generic;
using System.Drawing.IconLib;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using WineBootloader.Utils;

namespace WineBootloader;

/// <summary>
/// Stateless apart from the directory fields, which are computed once from the environment when the
/// class is first used.
/// </summary>
internal static class WineFileAssociationsLinux
{
    private const string MimeAppsFileName = "mimeapps.list";

    /// <summary>
    /// The ?? fallback applies only when XDG_CONFIG_HOME is unset; a variable that is set but empty
    /// is kept as is.
    /// </summary>
    private static readonly string ConfigDirectory =
        Environment.GetEnvironmentVariable("XDG_CONFIG_HOME") ??
        $"{WineUtil.GetUserHomeDirNative()}/.config";

    private static readonly string LocalShareDirectory =
        Environment.GetEnvironmentVariable("XDG_DATA_HOME") ??
        $"{WineUtil.GetUserHomeDirNative()}/.local/share";

    private static readonly string LocalShareIconsDirectory = $"{LocalShareDirectory}/icons/hicolor";
    private static readonly string LocalShareMimeDirectory = $"{LocalShareDirectory}/mime";
    private static readonly string LocalShareMimePackagesDirectory = $"{LocalShareMimeDirectory}/packages";
    private static readonly string LocalShareApplicationsDirectory = $"{LocalShareDirectory}/applications";
    /// <summary>
    /// The parent of the data directory, so "/home/u/.local/share" gives "/home/u/.local" and the
    /// launcher goes to "/home/u/.local/bin". A custom XDG_DATA_HOME moves the bin directory along
    /// with it.
    /// </summary>
    private static readonly string LocalDirectory = Path.GetDirectoryName(LocalShareDirectory)!;
    private static readonly string LocalBinDirectory = $"{LocalDirectory}/bin";

    /// <summary>
    /// Per app, the steps run in this order: launcher script, desktop entry, icons, then MIME data.
    /// RefreshAsync runs once after all apps, not per app, and the token reaches only the awaited
    /// steps and native commands.
    /// </summary>
    public static async Task UpdateAsync(IEnumerable<FileAssociationApp> apps, bool userOutput, CancellationToken cancel)
    {
        // User alert
        void console(string s)
        {
            // userOutput only decides whether the line is also printed; every message is logged
            // either way.
            if (userOutput)
            {
                Console.WriteLine(s);
            }

            Log.Logger.Info(s);
        }

        foreach (var app in apps)
        {
            await UpdateAppShortcutAsync(console, app.Exe.AppId, app.Exe.Description, cancel).ConfigureAwait(false);
            await UpdateDesktopFile(console, app.Exe.AppId, app.Exe.Description, cancel).ConfigureAwait(false);
            await UpdateAppIcons(console, app.Exe.AppId, app.Exe.FullPath, cancel).ConfigureAwait(false);
            // An app with null Exts still gets its launcher, desktop entry and icons, but no MIME
            // type or default handler.
            if (app.Exts != null)
            {
                // One package file lists all of the app's extensions, while mimeapps.list is
                // edited once per extension.
                UpdateMimePackageFile(console, app.Exe.AppId, app.Exts);
                foreach (var (ext, _) in app.Exts)
                {
                    UpdateMimeAppsListFile(console, app.Exe.AppId, ext);
                }
            }
        }

        await RefreshAsync(cancel).ConfigureAwait(false);
    }

    /// <summary>
    /// Writes the launcher named after the app id, replacing any earlier one. The desktop entry's
    /// Exec line points at this same path, which UpdateDesktopFile rebuilds on its own.
    /// </summary>
    private static async Task UpdateAppShortcutAsync(Action<string> console, string appId, string description,
        CancellationToken cancel)
    {
        // Shortcut
        var localBinDirectoryPath = WineUtil.FromNativePath(LocalBinDirectory);
        if (!Directory.Exists(localBinDirectoryPath))
        {
            Directory.CreateDirectory(localBinDirectoryPath);
        }

        var appScriptPath = Path.Combine(localBinDirectoryPath, $"pelrivia-{appId}");

        // Only the bundle's file name and native directory are baked into the script, so the
        // script keeps working as long as the bundle stays where it was at update time.
        var bundlePath = WineUtil.GetRuntimeBundleDir();
        // The script embeds paths at write time. If the bundle moves, the script fails and tells
        // the user to rerun the update. Texts go in single quotes, each ' written as '\''.
        var appScript = $"""
                         #!/bin/bash
                         # {description}
                         app_id={appId}
                         app_description='{description.Replace("'", @"'\''")}'
                         appimage_filename={Path.GetFileName(bundlePath)}
                         appimage_directory='{WineUtil.ToNativePath(Path.GetDirectoryName(bundlePath)!)?.Replace("'", @"'\''")}'
                         appimage_filepath=$appimage_directory/$appimage_filename
                         appimage_url=https://downloads.example/$appimage_filename

                         if [ -f "$appimage_filepath" ]; then
                             {GetRuntimeInPlaceEnvVar()} "$appimage_filepath" {GetAppImageExtractAndRun()} --runtime-app-run $app_id "$@"
                         else
                         	if [ -t 0 ] ; then
                         		echo "$appimage_filepath not found."
                         		echo
                         		echo "If it was moved to a new location, run $appimage_filename --runtime-associations-update"
                         		echo "If it was deleted by mistake, download from $appimage_url"
                         	elif hash zenity 2>/dev/null; then
                         		zenity --error --no-wrap --text="$appimage_filepath not found.\n\nIf it was moved to a new location, run <i>$appimage_filename --runtime-associations-update</i>\nIf it was deleted by mistake, download from <u>$appimage_url</u>"
                         	else
                         		notify-send -t 0 -w -a "$app_description" -i com.pelrivia.$app_id "$appimage_filepath not found." "Run <i>$appimage_filename --runtime-associations-update</i> to update or download from <u>$appimage_url</u>"
                         	fi
                         fi

                         """.Replace("\r", "");
        // Every \r was stripped from the script text, so it has LF line endings even when this
        // source uses CRLF; bash would otherwise read a trailing \r as part of each command.
        File.WriteAllText(appScriptPath, appScript);
        // The executable bit is set by running chmod natively on the native form of the path;
        // without it, the desktop entry could not run the script directly.
        await WineUtil.NativeExecAsync($"chmod +x {WineUtil.ToNativePath(appScriptPath)}", false, cancel).ConfigureAwait(false);
        console($"Added {WineUtil.ToNativePath(appScriptPath)}");
    }

    /// <summary>
    /// Returns "PELRIVIA_RUNTIME_IN_PLACE=1" or "=0". In the script it prefixes the command, so
    /// bash sets it only for that one invocation.
    /// </summary>
    private static string GetRuntimeInPlaceEnvVar()
    {
        var runtimeInPlaceVal = WineUtil.IsRuntimeInPlace() ? "1" : "0";
        return $"PELRIVIA_RUNTIME_IN_PLACE={runtimeInPlaceVal}";
    }

    /// <summary>
    /// Only the exact value "1" adds the flag; unset or any other value gives an empty string,
    /// which leaves just extra spaces in the script line.
    /// </summary>
    private static string GetAppImageExtractAndRun()
    {
        var doExtract = Environment.GetEnvironmentVariable("PELRIVIA_RUNTIME_APPIMAGE_EXTRACT_AND_RUN");
        return doExtract is "1" ? "--appimage-extract-and-run" : "";
    }

    /// <summary>
    /// Runs synchronously and returns a completed task. An optional SVG is saved first, then PNGs
    /// from the executable's first icon.
    /// </summary>
    private static Task UpdateAppIcons(Action<string> console, string appId, string fullPath, CancellationToken cancel)
    {
        // Icons
        var iconsDirectory = WineUtil.FromNativePath(LocalShareIconsDirectory);
        if (!Directory.Exists(iconsDirectory))
        {
            Directory.CreateDirectory(iconsDirectory);
        }

        // The SVG is looked for beside the executable and copied with overwrite into the
        // "scalable" size folder.
        var scalableFilePath = Path.Combine(Path.GetDirectoryName(fullPath)!, "app.svg");
        if (File.Exists(scalableFilePath))
        {
            void scalableSave(string path)
            {
                File.Copy(scalableFilePath, path, true);
            }

            IconSaveAsAppIcon("scalable", $"com.pelrivia.{appId}.svg", scalableSave);
        }
        else
        {
            Log.Logger.Debug($"Not found {scalableFilePath}");
        }

        // Generic application icons
        var multiIcon = new MultiIcon();
        // Loads the icon resources of the executable itself; if it has none, only the SVG (when
        // present) is installed.
        multiIcon.Load(fullPath);
        var singleIcon = multiIcon.FirstOrDefault();
        if (singleIcon == null)
        {
            return Task.CompletedTask;
        }

        // Keeps one image per width, the one with the most bits per pixel. For example, 32x32 at 8
        // and 32 bits plus 16x16 at 4 bits yields two images: 32x32 at 32 bits and 16x16 at 4
        // bits. Images of equal width but different height share a group, so only one of them
        // survives.
        var icons = singleIcon
            .GroupBy(i => i.Size.Width)
            .Select(g => g.OrderByDescending(image => image?.PixelBitCount).FirstOrDefault())
            .Where(image => image != null)
            .Select(image => image!)
            .ToArray();
        for (var ii = 0; ii < icons.Length; ii++)
        {
            var appImage = icons[ii];
            // hicolor folders are named by size, such as "48x48", taken from the kept image.
            var folderName = $"{appImage.Size.Width}x{appImage.Size.Height}";

            void Save(string path)
            {
                // The Transparent bitmap of the icon image is what gets written as the PNG.
                appImage.Transparent.Save(path, ImageFormat.Png);
            }

            IconSaveAsAppIcon(folderName, $"com.pelrivia.{appId}.png", Save);
        }

        return Task.CompletedTask;

        // Creates "<size>/apps" under the hicolor directory and saves one file there. A failed
        // save is logged as a warning and skipped, so the other sizes and the rest of the update
        // still go ahead.
        void IconSaveAsAppIcon(string subFolder, string filename, Action<string> save)
        {
            var appIconsDirectory = Path.Combine(iconsDirectory, subFolder, "apps");
            if (!Directory.Exists(appIconsDirectory))
            {
                Directory.CreateDirectory(appIconsDirectory);
            }

            var iconPath = Path.Combine(appIconsDirectory, filename);
            try
            {
                save(iconPath);
                console($"Added {WineUtil.ToNativePath(iconPath)}");
            }
            catch (Exception e)
            {
                Log.Logger.Warning(e, $"Failed to save {iconPath}");
            }
        }
    }

    /// <summary>
    /// The Icon value is the icon file name without its extension, which is how the theme lookup
    /// finds the PNG and SVG files saved above. %f passes one selected file to the launcher.
    /// </summary>
    private static async Task UpdateDesktopFile(Action<string> console, string appId, string description,
        CancellationToken cancel)
    {
        var appScriptPath = Path.Combine(WineUtil.FromNativePath(LocalBinDirectory), $"pelrivia-{appId}");

        var applicationsDirectory = Path.GetFullPath(WineUtil.FromNativePath(LocalShareApplicationsDirectory));
        if (!Directory.Exists(applicationsDirectory))
        {
            Directory.CreateDirectory(applicationsDirectory);
        }

        var desktopFilePath = Path.Combine(applicationsDirectory, $"com.pelrivia.{appId}.desktop");
        var desktopEntry = $"""
                            [Desktop Entry]
                            Name={description}
                            Type=Application
                            Categories=Development
                            StartupNotify=true
                            MimeType=application/vnd.pelrivia.{appId}.*;
                            Icon=com.pelrivia.{appId}
                            Exec={WineUtil.ToNativePath(appScriptPath)} %f

                            """.Replace("\r", "");
        File.WriteAllText(desktopFilePath, desktopEntry);
        await WineUtil.NativeExecAsync($"chmod +x {WineUtil.ToNativePath(desktopFilePath)}", false, cancel).ConfigureAwait(false);
        console($"Added {WineUtil.ToNativePath(desktopFilePath)}");
    }

    /// <summary>
    /// Sets this app's desktop file as the handler for one extension's MIME type, written as
    /// "&lt;type&gt;=&lt;desktop file name&gt;;" in the added-associations section.
    /// </summary>
    private static void UpdateMimeAppsListFile(Action<string> console, string appId, string ext)
    {
        // mimeapps.list
        var mimeType = $"application/vnd.pelrivia.{appId}.{ext}";
        var mimeBlock = $"{mimeType}=com.pelrivia.{appId}.desktop;";
        var configDirectory = Path.GetFullPath(WineUtil.FromNativePath(ConfigDirectory));
        if (!Directory.Exists(configDirectory))
        {
            Directory.CreateDirectory(configDirectory);
        }

        var mimeAppsFilePath = Path.Combine(configDirectory, MimeAppsFileName);
        const string addedHeader = "[Added Associations]";
        // A missing file starts out as just the header, so a fresh file holds the header followed
        // by one line.
        var lines = File.Exists(mimeAppsFilePath) ? File.ReadAllLines(mimeAppsFilePath) : [addedHeader];
        // The line of this MIME type is dropped (not those of longer types that start alike,
        // such as ".docx" for ".doc"), then one fresh line goes right below the
        // "[Added Associations]" header, which is appended when missing, so repeated updates
        // leave a single entry.
        var sLines = lines
            .Where(l => !l.StartsWith(mimeType + "="))
            .ToList();
        if (!sLines.Contains(addedHeader))
            sLines.Add(addedHeader);
        sLines.Insert(sLines.IndexOf(addedHeader) + 1, mimeBlock);
        // ReadAllLines drops the line endings, so every line, the last included, is rewritten with
        // "\n"; a CRLF file comes out with LF endings.
        File.WriteAllText(mimeAppsFilePath, string.Concat(sLines.Select(s => s + "\n")));
        console($"Added {mimeType} to {WineUtil.ToNativePath(mimeAppsFilePath)}");
    }

    /// <summary>
    /// Builds one XML file per app with a mime-type element for each extension, matched by the glob
    /// "*.ext". Each update rewrites the whole file, so extensions no longer passed drop out of it.
    /// </summary>
    private static void UpdateMimePackageFile(Action<string> console, string appId,
        IEnumerable<(string ext, string desc)> exts)
    {
        // MIME package
        var xmlBuilder = new StringBuilder();
        xmlBuilder.AppendLine(
            """
            <?xml version="1.0" encoding="UTF-8"?>
            <mime-info xmlns="http://www.freedesktop.org/standards/shared-mime-info">
            """);
        // The description is escaped, so one with "<" or "&" still gives valid XML.
        foreach (var (ext, desc) in exts)
        {
            xmlBuilder.AppendLine(
                $"""
                   <mime-type type="application/vnd.pelrivia.{appId}.{ext}">
                 	<comment>{System.Security.SecurityElement.Escape(desc)}</comment>
                 	<icon name="com.pelrivia.{appId}"/>
                 	<glob pattern="*.{ext}"/>
                   </mime-type>
                 """);
        }

        xmlBuilder.AppendLine("</mime-info>");
        // As with the other generated files, \r is stripped so the XML has LF endings.
        var xml = xmlBuilder.ToString().Replace("\r", "");
        var localSharePackageDirectory = Path.GetFullPath(WineUtil.FromNativePath(LocalShareMimePackagesDirectory));
        if (!Directory.Exists(localSharePackageDirectory))
        {
            Directory.CreateDirectory(localSharePackageDirectory);
        }

        var mimePackagePath = Path.Combine(localSharePackageDirectory, $"application-vnd.pelrivia.{appId}.xml");
        File.WriteAllText(mimePackagePath, xml);
        console($"Added {WineUtil.ToNativePath(mimePackagePath)}");
    }

    /// <summary>
    /// Each removal step returns quietly when its directory or file is missing, so removing an app
    /// that was never registered only logs nothing and refreshes the caches.
    /// </summary>
    public static async Task RemoveAsync(string appId, bool userOutput, CancellationToken cancel)
    {
        // User alert
        void console(string s)
        {
            if (userOutput)
            {
                Console.WriteLine(s);
            }

            Log.Logger.Info(s);
        }

        RemoveAppIcons(console, appId);
        RemoveAppShortcut(console, appId);
        RemoveDesktopFile(console, appId);
        RemoveMimePackageFile(console, appId);
        RemoveMimeAppsListFile(console, appId);
        await RefreshAsync(cancel).ConfigureAwait(false);
    }

    private static void RemoveAppIcons(Action<string> console, string appId)
    {
        // Icons
        var iconsDirectory = WineUtil.FromNativePath(LocalShareIconsDirectory);
        if (!Directory.Exists(iconsDirectory))
        {
            return;
        }

        // Searches every size folder recursively; one pattern covers both the .png and .svg names.
        // The pattern "com.pelrivia.a.*" does not match files of an app with id "ab", because of
        // the dot after the id.
        foreach (var file in Directory.EnumerateFiles(iconsDirectory, $"com.pelrivia.{appId}.*",
                     SearchOption.AllDirectories))
        {
            FileUtil.Delete(file);
            console($"Removed {WineUtil.ToNativePath(file)}");
        }
    }

    private static void RemoveAppShortcut(Action<string> console, string appId)
    {
        // Shortcut
        var localBinDirectory = Path.GetFullPath(WineUtil.FromNativePath(LocalBinDirectory));
        if (!Directory.Exists(localBinDirectory))
        {
            return;
        }

        // With a real id the pattern is an exact name, so at most one file matches; with "*" every
        // launcher with that prefix matches.
        foreach (var file in Directory.EnumerateFiles(localBinDirectory, $"pelrivia-{appId}"))
        {
            FileUtil.Delete(file);
            console($"Removed {WineUtil.ToNativePath(file)}");
        }
    }

    private static void RemoveDesktopFile(Action<string> console, string appId)
    {
        // Desktop
        var localShareApplicationsDirectory =
            Path.GetFullPath(WineUtil.FromNativePath(LocalShareApplicationsDirectory));
        if (!Directory.Exists(localShareApplicationsDirectory))
        {
            return;
        }

        // Deletes the app's .desktop file; the dot after the id keeps other ids that begin with
        // the same letters.
        foreach (var file in Directory.EnumerateFiles(localShareApplicationsDirectory, $"com.pelrivia.{appId}.*"))
        {
            FileUtil.Delete(file);
            console($"Removed {WineUtil.ToNativePath(file)}");
        }
    }

    private static void RemoveMimeAppsListFile(Action<string> console, string appId)
    {
        var configDirectory = Path.GetFullPath(WineUtil.FromNativePath(ConfigDirectory));
        if (!Directory.Exists(configDirectory))
        {
            return;
        }

        // mimeapps.list
        var mimeAppsFilePath = Path.Combine(configDirectory, MimeAppsFileName);
        if (!File.Exists(mimeAppsFilePath))
        {
            return;
        }

        var lines = File.ReadAllLines(mimeAppsFilePath);
        // The dot after the id ends it, so id "ab" keeps the lines of "abc". An empty id keeps the
        // text without it, which matches every app's lines.
        var mimeType = $"application/vnd.pelrivia.{appId}";
        var mimeTypePrefix = appId.Length > 0 ? mimeType + "." : mimeType;
        // When no line matches, the file is left untouched instead of being rewritten.
        if (!lines.Any(s => s.Contains(mimeTypePrefix)))
        {
            return;
        }

        // Drops a line if the prefix appears anywhere in it, whichever section it is in, and
        // rewrites the remaining lines with LF endings.
        File.WriteAllText(mimeAppsFilePath,
            string.Concat(lines.Where(s => !s.Contains(mimeTypePrefix)).Select(s => s + "\n")));
        console($"Removed {mimeType} entries from {WineUtil.ToNativePath(mimeAppsFilePath)}");
    }

    private static void RemoveMimePackageFile(Action<string> console, string appId)
    {
        // MIME package
        var localSharePackageDirectory = Path.GetFullPath(WineUtil.FromNativePath(LocalShareMimePackagesDirectory));
        if (!Directory.Exists(localSharePackageDirectory))
        {
            return;
        }

        // Matches the package file "application-vnd…{appId}.xml" written by UpdateMimePackageFile,
        // or every such file when the id is "*".
        foreach (var file in Directory.EnumerateFiles(localSharePackageDirectory,
                     $"application-vnd.pelrivia.{appId}.*"))
        {
            FileUtil.Delete(file);
            console($"Removed {WineUtil.ToNativePath(file)}");
        }
    }

    /// <summary>
    /// Unlike the other two entry points, userOutput defaults to false here, so a call without it
    /// only logs.
    /// </summary>
    public static async Task CleanupAsync(CancellationToken cancel, bool userOutput = false)
    {
        // User alert
        void console(string s)
        {
            if (userOutput)
            {
                Console.WriteLine(s);
            }

            Log.Logger.Info(s);
        }

        // "*" is sent as a wildcard into the file-name patterns below, so every "com.pelrivia.*"
        // and "pelrivia-*" file goes regardless of app id.
        var appId = "*";
        RemoveAppIcons(console, appId);
        RemoveAppShortcut(console, appId);
        RemoveDesktopFile(console, appId);
        RemoveMimePackageFile(console, appId);
        // Passing an empty id makes the substring "application/vnd.pelrivia." match every entry
        // this program has written, whatever the app. Passing "*" as the other calls do would
        // match nothing, because Contains compares literal text.
        RemoveMimeAppsListFile(console, "");
        await RefreshAsync(cancel).ConfigureAwait(false);
    }

    /// <summary>
    /// Rebuilds the MIME database, the desktop-file cache and the icon caches from the native
    /// directories, then asks the menu to reload. The commands run one after another in this order,
    /// each awaited before the next.
    /// </summary>
    private static async Task RefreshAsync(CancellationToken cancel)
    {
        await WineUtil.NativeExecAsync($"update-mime-database {LocalShareMimeDirectory}", false, cancel).ConfigureAwait(false);
        await WineUtil.NativeExecAsync($"update-desktop-database {LocalShareApplicationsDirectory}", false, cancel).ConfigureAwait(false);
        await WineUtil.NativeExecAsync($"update-icon-caches {LocalShareIconsDirectory}", false, cancel).ConfigureAwait(false);
        await WineUtil.NativeExecAsync("xdg-desktop-menu forceupdate", false, cancel).ConfigureAwait(false);
    }

    /// <summary>
    /// True only when both the MIME package and the launcher script exist. The desktop entry, icons
    /// and mimeapps.list lines are not checked.
    /// </summary>
    public static bool AreAssociationsCreated(string appId)
    {
        var localSharePackageDirectory = Path.GetFullPath(WineUtil.FromNativePath(LocalShareMimePackagesDirectory));
        var mimeTypeFile = Path.Combine(localSharePackageDirectory, $"application-vnd.pelrivia.{appId}.xml");
        var localBinDirectory = WineUtil.FromNativePath(LocalBinDirectory);
        var appShortcutFile = Path.Combine(localBinDirectory, $"pelrivia-{appId}");
        return File.Exists(mimeTypeFile) && File.Exists(appShortcutFile);
    }
}
