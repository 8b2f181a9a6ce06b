/*
 * Checks for and installs updates of the bundled runtime when running under Wine on Linux or
 * macOS. WineUpdater picks the platform class from OsUtil.DetermineOs. Each platform class locates
 * its updater from WineUtil paths, runs it through WineUtil.NativeExecAsync and turns exit codes
 * into a bool or a WineUpdaterException. After a negative result, a NextUpdateCheck file in the
 * app data folder holds background checks off for a day. Build metadata is read from config.<name>
 * files inside the bundle.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using WineBootloader.Utils;

namespace WineBootloader;

internal static class WineUpdater
{
    /// <summary>
    /// True only under Wine on Linux or macOS; this gates background checks.
    /// </summary>
    public static bool IsAvailable
    {
        get
        {
            var os = OsUtil.DetermineOs();

            return os is OsType.LinuxWine or OsType.MacWine;
        }
    }

    /// <summary>
    /// Windows native always reports an update, and any other OS reports none. When no update is
    /// found, the next check is pushed a day ahead. An available update writes nothing, so the next
    /// background check runs again; exceptions also skip the write.
    /// </summary>
    public static async Task<bool> CheckForUpdateAsync(bool interactive, string? updateUrl, CancellationToken cancel = default)
    {
        var updateAvailable = false;

        // ReSharper disable once SwitchStatementMissingSomeEnumCasesNoDefault
        switch (OsUtil.DetermineOs())
        {
            case OsType.LinuxWine:

                updateAvailable = await WineUpdaterLinux.CheckForUpdateAsync(interactive, updateUrl, cancel).ConfigureAwait(false);

                break;

            case OsType.MacWine:

                updateAvailable = await WineUpdaterOsx.CheckForUpdateAsync(interactive, updateUrl, cancel).ConfigureAwait(false);

                break;

            case OsType.WindowsNative:

                updateAvailable = true;

                break;
        }

        if (!updateAvailable)
        {
            SetNextUpdateCheckDate(DateTime.Now + TimeSpan.FromDays(1));
        }

        return updateAvailable;
    }

    public static async Task UpdateAsync(bool interactive, string? updateUrl, CancellationToken cancel = default)
    {
        // ReSharper disable once SwitchStatementMissingSomeEnumCasesNoDefault
        switch (OsUtil.DetermineOs())
        {
            case OsType.LinuxWine:

                await WineUpdaterLinux.UpdateAsync(interactive, updateUrl, cancel).ConfigureAwait(false);

                break;

            case OsType.MacWine:

                await WineUpdaterOsx.UpdateAsync(interactive, updateUrl, cancel).ConfigureAwait(false);

                break;
        }
    }

    private static string GetNextUpdateCheckFilePath()
    {
        return Path.Combine(SpecialFolders.GetAppDataPath(), "NextUpdateCheck");
    }

    public static void SetNextUpdateCheckDate(DateTime date)
    {
        try
        {
            // Stored in round-trip format. Failures are swallowed, leaving any earlier file as it
            // was.
            File.WriteAllText(GetNextUpdateCheckFilePath(), date.ToString("o", CultureInfo.InvariantCulture));
        }
        catch
        {
            // ignore
        }
    }

    /// <summary>
    /// A missing, unparsable or unreadable file gives MinValue, which makes a check due right away.
    /// </summary>
    public static DateTime GetNextUpdateCheckDate()
    {
        try
        {
            var nextUpdateCheckFilePath = GetNextUpdateCheckFilePath();

            if (!File.Exists(nextUpdateCheckFilePath))
            {
                return DateTime.MinValue;
            }

            var dateString = File.ReadAllText(nextUpdateCheckFilePath);

            if (DateTime.TryParse(dateString, out var value))
            {
                return value;
            }

            return DateTime.MinValue;
        }
        catch
        {
            return DateTime.MinValue;
        }
    }

    /// <summary>
    /// Returns false when not under Wine, when the stored next-check time is still ahead, or when
    /// the check throws, cancellation included. The exception is logged as a warning.
    /// </summary>
    public static async Task<bool> BackgroundCheckForUpdateAsync(string? updateUrl, CancellationToken cancel = default)
    {
        if (!IsAvailable)
        {
            return false;
        }

        var currentTime = DateTime.Now;
        var nextCheckTime = GetNextUpdateCheckDate();

        if (currentTime < nextCheckTime)
        {
            Log.Logger.Verbose($"Skipping background check, next check on {nextCheckTime}");

            return false;
        }

        try
        {
            Log.Logger.Info("Checking for update...");

            // Runs non-interactively, so the native updater shows no window of its own.
            var available = await CheckForUpdateAsync(false, updateUrl, cancel).ConfigureAwait(false);

            Log.Logger.Info(available ? "Update available" : "No update available");

            return available;
        }
        catch (Exception ex)
        {
            Log.Logger.Warning(ex, "Failed checking for update");
        }

        return false;
    }

    /// <summary>
    /// Reads config.unique-id; on failure buildId is empty and the result is false.
    /// </summary>
    public static bool GetBuildId(out string buildId)
    {
        try
        {
            return ReadConfig("unique-id", out buildId);
        }
        catch (Exception ex)
        {
            Log.Logger.Warning(ex, "Failed getting build number");
        }

        buildId = "";

        return false;
    }

    public static bool GetBuildDate(out DateTime buildDate)
    {
        try
        {
            if (ReadConfig("build-date", out var value))
            {
                // Expects a date, a literal T, a two-digit hour and an offset such as +02:00. A
                // mismatch throws FormatException, which is caught below and yields MinValue.
                buildDate = DateTime.ParseExact(value, "yyyy-MM-dd'T'HHzzz", null);

                return true;
            }
        }
        catch (Exception ex)
        {
            Log.Logger.Warning(ex, "Failed getting build date");
        }

        buildDate = DateTime.MinValue;

        return false;
    }

    /// <summary>
    /// Any OS other than Wine on Linux or macOS, and any exception such as a missing runtime
    /// variable, gives an empty value and false.
    /// </summary>
    private static bool ReadConfig(string configName, out string configValue)
    {
        try
        {
            // ReSharper disable once SwitchStatementMissingSomeEnumCasesNoDefault
            switch (OsUtil.DetermineOs())
            {
                case OsType.LinuxWine:

                    return WineUpdaterLinux.ReadConfig(configName, out configValue);

                case OsType.MacWine:

                    return WineUpdaterOsx.ReadConfig(configName, out configValue);
            }
        }
        catch (Exception ex)
        {
            Log.Logger.Warning(ex, "Failed reading config");
        }

        configValue = "";

        return false;
    }
}

#region Linux

internal static class WineUpdaterLinux
{
    /// <summary>
    /// Exit code 0 means up to date and 1 means an update exists; anything else is treated as a
    /// connectivity failure and thrown. A runtime path ending in AppRun is not an .AppImage file,
    /// so it reports no update.
    /// </summary>
    public static async Task<bool> CheckForUpdateAsync(bool interactive, string? updateUrl, CancellationToken cancel)
    {
        GetUpdater(out var appImageUpdaterNative, out var appImageNative);

        // Only .AppImage files are updatable for now
        if (appImageNative.EndsWith("AppRun"))
        {
            return false;
        }

        var gui = interactive ? "--gui" : "";
        // An empty or null URL omits the -u option; otherwise the URL is passed with a zsync|
        // prefix.
        var url = string.IsNullOrEmpty(updateUrl) ? "" : $"-u \"zsync|{updateUrl}\"";

        var (exitCode, _) = await WineUtil.NativeExecAsync($"{appImageUpdaterNative} --check-for-update \"{appImageNative}\" {gui} {url}", false, cancel).ConfigureAwait(false);

        if (exitCode is < 0 or > 1)
        {
            throw new WineUpdaterException($"No internet connectivity? (exit code {exitCode})");
        }

        return exitCode == 1;
    }

    public static async Task UpdateAsync(bool interactive, string? updateUrl, CancellationToken cancel)
    {
        GetUpdater(out var appImageUpdaterNative, out var appImageNative);

        var gui = interactive ? "--gui" : "";
        var url = string.IsNullOrEmpty(updateUrl) ? "" : $"-u \"zsync|{updateUrl}\"";

        var command = $"{appImageUpdaterNative} --remove-old \"{appImageNative}\" {gui} {url}";

        // Only exit code 0 is success; 2 is reported as a failed check, and every other code as an
        // unexpected error.
        var (exitCode, _) = await WineUtil.NativeExecAsync(command, !interactive, cancel).ConfigureAwait(false);

        // https://github.com/AppImageCommunity/AppImageUpdate/issues/125
        switch (exitCode)
        {
            case 0:
                break;

            case 2:
                throw new WineUpdaterException("Update check failed, no internet connectivity?");

            default:
                throw new WineUpdaterException($"Unexpected update error (exit code {exitCode})");
        }
    }

    /// <summary>
    /// Paths come from WineUtil. Existence is checked on the path as this process sees it, while
    /// the command line gets the ToNativePath forms. A missing variable or updater throws
    /// WineUpdaterException.
    /// </summary>
    private static void GetUpdater(out string appImageUpdaterNative, out string appImageNative)
    {
        var toolsDir = WineUtil.GetToolsDir() ?? throw new WineUpdaterException("Tools directory environment variable not available");
        var appImage = WineUtil.GetRuntimeBundleDir() ?? throw new WineUpdaterException("Runtime bundle environment variable not available");

        appImageNative = WineUtil.ToNativePath(appImage);

        var appImageUpdater = Path.Combine(toolsDir, "appimageupdatetool-x86_64.AppImage");

        appImageUpdaterNative = WineUtil.ToNativePath(appImageUpdater);

        Log.Logger.Debug("Updater path: " + appImageUpdaterNative);
        Log.Logger.Debug("Image path: " + appImageNative);

        if (!File.Exists(appImageUpdater))
        {
            throw new WineUpdaterException("Updater not found");
        }
    }

    /// <summary>
    /// Reads &lt;runtime dir&gt;/appimage/config.&lt;name&gt; as UTF-8 with trailing newlines
    /// trimmed. A missing file gives an empty value and false; a missing runtime variable throws.
    /// </summary>
    public static bool ReadConfig(string configName, out string configValue)
    {
        var runtimeDir = WineUtil.GetRuntimeDir() ?? throw new WineUpdaterException("Runtime bundle environment variable not available");
        var configPath = Path.Combine(runtimeDir, "appimage", $"config.{configName}");

        if (File.Exists(configPath))
        {
            configValue = File.ReadAllText(configPath, System.Text.Encoding.UTF8).TrimEnd('\n');

            return true;
        }

        configValue = "";

        return false;
    }
}

#endregion

#region Mac

internal static class WineUpdaterOsx
{
    /// <summary>
    /// 0 and 4 are the only non-error codes; CheckForUpdateAsync maps 0 to update available and 4
    /// to none.
    /// </summary>
    private static bool IsExitCodeError(int exitCode)
    {
        return exitCode != 0 && exitCode != 4;
    }

    /// <summary>
    /// Known codes get fixed messages; others get the exit code plus a hint from the output. Output
    /// containing -- is cut to its first sentence and dropped if that still has --. "Unknown option
    /// --x. Usage" gives no hint, while "No network. See --help" keeps "No network".
    /// </summary>
    private static Exception GetExceptionFromExitCode(int exitCode, string commandOutput)
    {
        var hint = string.IsNullOrEmpty(commandOutput) ? string.Empty : $"\n\nHint: {commandOutput}";

        if (!string.IsNullOrEmpty(hint) && hint.Contains("--"))
        {
            hint = hint.Split('.').FirstOrDefault() ?? string.Empty;

            if (hint.Contains("--"))
            {
                hint = string.Empty;
            }
        }

        return exitCode switch
        {
            1 => new WineUpdaterException("Cannot perform update check, check internet connection."),
            3 => new WineUpdaterException("Cannot perform update, permission denied. Please retry as administrator."),
            5 => new WineUpdaterException("Update was cancelled."),
            14 => new WineUpdaterException("Unable to find the runtime bundle."),
            _ => new WineUpdaterException($"Error while performing update (Exit Code: {exitCode}).{hint}")
        };
    }

    /// <summary>
    /// Refuses when WineUtil.IsRuntimeInPlace is true. Here interactive adds no --gui; it only sets
    /// the second NativeExecAsync argument to !interactive.
    /// </summary>
    public static async Task<bool> CheckForUpdateAsync(bool interactive, string? updateUrl, CancellationToken cancel)
    {
        if (WineUtil.IsRuntimeInPlace())
        {
            throw new WineUpdaterException("Cannot perform update check when App is inside the DMG.");
        }

        GetUpdater(out var updaterBundleNative, out var appBundleNative);

        var url = string.IsNullOrEmpty(updateUrl) ? "" : $"--feed-url={updateUrl}";

        // https://github.com/sparkle-project/Sparkle/blob/3efec7e9f8bd1c514a23e7f99344eafdefa69b08/Autoupdate/dummy-main.m
        var (exitCode, commandOutput) = await WineUtil.NativeExecAsync($"\"{updaterBundleNative}\" \"{appBundleNative}\" --check-for-update {url}", !interactive, cancel).ConfigureAwait(false);

        if (IsExitCodeError(exitCode))
        {
            throw GetExceptionFromExitCode(exitCode, commandOutput);
        }

        return exitCode == 0;
    }

    public static async Task UpdateAsync(bool interactive, string? updateUrl, CancellationToken cancel)
    {
        if (WineUtil.IsRuntimeInPlace())
        {
            throw new WineUpdaterException("Cannot perform update when App is inside the DMG.");
        }

        GetUpdater(out var updaterBundleNative, out var appBundleNative);

        var gui = interactive ? "--gui" : "";
        var url = string.IsNullOrEmpty(updateUrl) ? "" : $"--feed-url={updateUrl}";

        // https://github.com/sparkle-project/Sparkle/blob/3efec7e9f8bd1c514a23e7f99344eafdefa69b08/Autoupdate/dummy-main.m
        var (exitCode, commandOutput) = await WineUtil.NativeExecAsync($"\"{updaterBundleNative}\" \"{appBundleNative}\" {gui} {url}", false, cancel).ConfigureAwait(false);

        // Exit codes 0 and 4 both count as success.
        if (IsExitCodeError(exitCode))
        {
            throw GetExceptionFromExitCode(exitCode, commandOutput);
        }
    }

    /// <summary>
    /// The updater binary is expected at Contents/Helpers/Updater.app/Contents/MacOS/Updater inside
    /// the app bundle. Both the bundle and binary paths are converted with ToNativePath for the
    /// command line, and a missing binary throws.
    /// </summary>
    private static void GetUpdater(out string updaterBundleNative, out string appBundleNative)
    {
        var appBundle = WineUtil.GetRuntimeBundleDir() ?? throw new WineUpdaterException("Runtime bundle environment variable not available");

        var bundleHelpers = Path.Combine(appBundle, "Contents", "Helpers");

        appBundleNative = WineUtil.ToNativePath(appBundle);

        var updaterBundle = Path.Combine(bundleHelpers, "Updater.app", "Contents", "MacOS", "Updater");

        updaterBundleNative = WineUtil.ToNativePath(updaterBundle);

        Log.Logger.Debug("Updater path: " + updaterBundleNative);
        Log.Logger.Debug("App path: " + appBundleNative);

        if (!File.Exists(updaterBundle))
        {
            throw new WineUpdaterException("Updater not found");
        }
    }

    /// <summary>
    /// Reads Contents/Resources/Config/config.&lt;name&gt; in the bundle, trimming trailing
    /// newlines; a missing file gives an empty value and false.
    /// </summary>
    public static bool ReadConfig(string configName, out string configValue)
    {
        var appBundle = WineUtil.GetRuntimeBundleDir() ?? throw new WineUpdaterException("Runtime bundle environment variable not available");
        var configPath = Path.Combine(appBundle, "Contents", "Resources", "Config", $"config.{configName}");

        if (File.Exists(configPath))
        {
            configValue = File.ReadAllText(configPath, System.Text.Encoding.UTF8).TrimEnd('\n');

            return true;
        }

        configValue = "";

        return false;
    }
}

#endregion

/// <summary>
/// Carries the user-facing messages raised by the updater classes.
/// </summary>
internal class WineUpdaterException : ApplicationException
{
    public WineUpdaterException(string message) : base(message) { }
}
