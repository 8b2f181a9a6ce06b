using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace WineBootloader.Utils;

/// <summary>
/// Runs an application's installer, or the uninstaller its installation registered.
/// </summary>
internal static class InstallerUtil
{
    private static readonly string[] UninstallKeys =
    {
        @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
        @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall",
    };

    /// <summary>
    /// The path may be native. A .msi package goes through msiexec, anything else is the
    /// installer program itself. Succeeds when it exits with 0.
    /// </summary>
    public static async Task<bool> InstallAsync(string installerPath, string description, CancellationToken cancel = default)
    {
        var path = WineUtil.FromNativePath(installerPath);
        var startInfo = string.Equals(Path.GetExtension(path), ".msi", StringComparison.OrdinalIgnoreCase)
            ? new ProcessStartInfo("msiexec", $"/i \"{path}\"")
            : new ProcessStartInfo(path);

        Log.Logger.Info($"Installing {description}");
        return await RunAsync(startInfo, cancel).ConfigureAwait(false);
    }

    /// <summary>
    /// Runs the uninstaller of the installed product whose name matches the description as its
    /// shortcut's would. False when nothing matches.
    /// </summary>
    public static async Task<bool> UninstallAsync(string description, CancellationToken cancel = default)
    {
        var product = ShortcutUtil.OrderMatches(description, EnumerateInstalledProducts(), p => p.displayName).FirstOrDefault();
        if (product.uninstallString is null)
        {
            Log.Logger.Warning($"No installed product found for {description}");
            return false;
        }

        Log.Logger.Info($"Uninstalling {product.displayName}");
        return await RunAsync(ParseCommandLine(product.uninstallString), cancel).ConfigureAwait(false);
    }

    private static (string displayName, string uninstallString)[] EnumerateInstalledProducts()
    {
        return new[] { Registry.LocalMachine, Registry.CurrentUser }
            .SelectMany(root => UninstallKeys.Select(name => root.OpenSubKey(name)))
            .Where(key => key is not null)
            .SelectMany(key =>
            {
                using (key)
                {
                    return key!.GetSubKeyNames().Select(name =>
                    {
                        using var product = key.OpenSubKey(name);
                        return (displayName: product?.GetValue("DisplayName") as string, uninstallString: product?.GetValue("UninstallString") as string);
                    }).ToArray();
                }
            })
            .Where(p => !string.IsNullOrEmpty(p.displayName) && !string.IsNullOrEmpty(p.uninstallString))
            .ToArray()!;
    }

    /// <summary>
    /// A quoted program path followed by its arguments, or a program name and its arguments, as
    /// "MsiExec.exe /X{…}". A program path is turned into the form this process opens.
    /// </summary>
    private static ProcessStartInfo ParseCommandLine(string commandLine)
    {
        commandLine = commandLine.Trim();
        var end = commandLine.StartsWith("\"") ? commandLine.IndexOf('"', 1) : commandLine.IndexOf(' ');
        if (end < 0)
            end = commandLine.Length;

        var program = commandLine.Substring(0, end).Trim('"');
        var arguments = commandLine.Substring(Math.Min(end + 1, commandLine.Length)).Trim();
        if (program.IndexOfAny(new[] { '\\', '/' }) >= 0)
            program = WineUtil.FromNativePath(WineUtil.ToNativePath(program));

        return new ProcessStartInfo(program, arguments);
    }

    private static async Task<bool> RunAsync(ProcessStartInfo startInfo, CancellationToken cancel)
    {
        startInfo.UseShellExecute = false;
        Log.Logger.Debug($"Running {startInfo.FileName} {startInfo.Arguments}");
        try
        {
            using var process = Process.Start(startInfo)!;
            var exitCode = await process.WaitForExitAsync(cancel).ConfigureAwait(false);
            Log.Logger.Info($"{startInfo.FileName} exited with code {exitCode}");
            return exitCode == 0;
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            Log.Logger.Error(e, $"Failed to run {startInfo.FileName}");
            return false;
        }
    }
}
