/*
 * Builds the bootloader's command line with System.CommandLine, parses the process arguments, runs
 * the matched command, and tells the caller whether to stop or to go on and launch an app. The
 * constructor creates argument and option instances once, so several commands can share them and
 * actions can read them back with GetValue. HandleCliAsync builds a root command from
 * EnumerateAvailableCommands and parses twice: a lenient pass collects the tokens meant for the
 * launched app, and a strict pass checks the bootloader's own tokens. Actions read and write the
 * shared IniFile config, and the app-run action stores the chosen app id in a field that
 * HandleCliAsync returns. StopAfterCommand decides the stop flag from the type of the matched
 * action and its StopAfterThis setting.
 */
using System;
using System.Collections.Generic;
using System.CommandLine;
using System.CommandLine.Help;
using System.CommandLine.Invocation;

using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

using WineBootloader.Ui;
using WineBootloader.Utils;
using WineBootloader.Utils.Ini;

namespace WineBootloader;

/// <summary>
/// Holds the config and the shared symbols. Each instance records at most one app id for
/// HandleCliAsync to return.
/// </summary>
internal class WineBootloaderCli
{
    /// <summary>
    /// Shared by every command action. app-add and app-remove change it in memory and then persist
    /// it with IniFileUtil.Write.
    /// </summary>
    private IniFile m_config;

    /// <summary>
    /// Every command name and root option name starts with this. HandleCliAsync uses it to tell
    /// bootloader tokens from app tokens and to drop root options that lack it.
    /// </summary>
    public const string BootloaderArgsPrefix = "--runtime-";

    public const string HelpCommand = "help";

    /// <summary>
    /// Each symbol is created once here because the same instance is attached to several commands
    /// and later read with GetValue. m_appIdArg, for example, serves app-run, app-add, app-remove,
    /// app-install and app-uninstall.
    /// </summary>
    public WineBootloaderCli(IniFile config)
    {
        m_config = config;

        // ExactlyOne means a command using this argument fails to parse without it. The result is
        // a ParseErrorAction, which makes StopAfterCommand return true.
        m_appIdArg = new Argument<string>("app-id")
        {
            Description = "Application unique identifier",
            Arity = ArgumentArity.ExactlyOne
        };

        // The option itself is not required. ExactlyOne only demands a value when the option is
        // given, so app-add still checks it for null.
        m_addAppDescriptionOption = new Option<string>("--description")
        {
            Description = "Application description (shall match the application shortcut name)",
            Arity = ArgumentArity.ExactlyOne
        };

        m_addAppUrlOption = new Option<string>("--url")
        {
            Description = "Application download URL",
            Arity = ArgumentArity.ZeroOrOne
        };

        m_addAppInstallerOption = new Option<string>("--installer")
        {
            Description = "Application installer location",
            Arity = ArgumentArity.ZeroOrOne
        };

        m_acceptEulaOption = new Option<bool>("--accept-eula")
        {
            Description = "Accept EULA"
        };

        m_downloadLatestOption = new Option<bool>("--download-latest")
        {
            Description = "Download latest (instead of using local installer)"
        };

        // ZeroOrOne lets the path be omitted. The save-support-info action then falls back to its
        // default path.
        m_supportInfoPath = new Argument<string>("path")
        {
            Description = "Support info path (default: ~/pelrivia-runtime-support-info.zip)",
            Arity = ArgumentArity.ZeroOrOne
        };

        m_execArg = new Argument<string>("command")
        {
            Description = "Wine command to execute (don't forget to use quotes if the command has spaces)",
            Arity = ArgumentArity.ExactlyOne
        };
    }

    #region Entry Point

    /// <summary>
    /// Returns stop = true when the caller should exit with exitCode, for example after help, a
    /// parse error or any command other than app-run. leftoverArgs holds the tokens meant for the
    /// launched app. wellKnownAppId is non-null only when app-run ran. On an exception the result
    /// is (true, -1, null, null).
    /// </summary>
    public async Task<(bool stop, int exitCode, string[] leftoverArgs, string? wellKnownAppId)> HandleCliAsync(string[] args, CancellationToken cancel = default)
    {
        // Recursive lets the option appear after any subcommand. Hidden keeps it out of the help
        // text.
        var logOption = new Option<string>(BootloaderArgsPrefix + "log")
        {
            Hidden = true,
            Recursive = true
        };

        var verboseOption = new Option<bool>(BootloaderArgsPrefix + "verbose")
        {
            Hidden = true,
            Recursive = true
        };

        // An unlimited width stops the help output from wrapping long lines.
        var helpAction =  new HelpAction { MaxWidth = int.MaxValue };
        // The help option gets the prefixed name because the default options are removed below. A
        // plain --help is therefore not consumed here and stays among the leftover tokens.
        var helpOption = new HelpOption(BootloaderArgsPrefix + "help") { Action = helpAction };

        var rootCommand = new RootCommand("Pelrivia Wine Bootloader")
        {
            logOption,
            verboseOption,
            helpOption
        };

        // Available commands

        foreach (var command in EnumerateAvailableCommands())
        {
            // Each command already carries the prefix, added by CreateCommand.
            rootCommand.Add(command);
        }

        // Needed for now because of complicated interaction ('get last parse error' + 'unmatched token' behaviours)
        // ... couldn't find 'invoke & continue' behaviour either.
        rootCommand.TreatUnmatchedTokensAsErrors = false;
        // Giving the root an action lets a run with no subcommand parse and invoke. That action is
        // not help, a parse error or an IBootloaderCliAction, so the caller does not stop.
        rootCommand.SetAction(_ => 0); // return value is never used

        // Remove options relevant to other runtime components (like nuget downloader, etc.)
        foreach (var option in rootCommand.Options.Where(o => !o.Name.StartsWith(BootloaderArgsPrefix)).ToArray())
        {
            // The filter is copied with ToArray because removing items while enumerating the live
            // Options collection would fail. This drops the root's built-in options, whose names
            // lack the prefix.
            rootCommand.Options.Remove(option);
        }

        // In this lenient pass unknown tokens land in UnmatchedTokens instead of producing errors.
        var cliContext = rootCommand.Parse(args);

        // Parse without failing on unmatched commands to get the list of other args
        var stopAfterCommand = StopAfterCommand(cliContext);
        // Example: for "--runtime-app-run foo -x bar", foo fills app-id and "-x" and "bar" become
        // otherArgs. An unknown "--runtime-" token is kept out of otherArgs so the strict pass
        // below reports it. When the command stops, no tokens are handed on.
        var otherArgs = stopAfterCommand
            ? Array.Empty<string>()
            : cliContext.UnmatchedTokens.Where(t => !t.StartsWith(BootloaderArgsPrefix)).ToArray();

        // Parse now failing on unmatched commands to produce expected exit codes
        rootCommand.TreatUnmatchedTokensAsErrors = true;
        // The strict pass sees the arguments without the tokens collected in otherArgs. Any
        // prefixed token that still does not match now gives a ParseErrorAction and a non-zero
        // exit code.
        cliContext = rootCommand.Parse(args.Where(t => !otherArgs.Contains(t)).ToArray());
        // Recomputed from the strict result, which can now be a parse error where the lenient pass
        // was not.
        stopAfterCommand = StopAfterCommand(cliContext);

        // Setup Logging

        var logValue = cliContext.GetValue(logOption) ?? (cliContext.GetValue(verboseOption) ? "vrb" : null);
        // Logging starts after both parses, so the log options can take effect, and before
        // invocation, so every command action can log.
        Log.Initialize(new LogBuilder()
            .Console(logValue)
            .File(WineUtil.GetRuntimeSessionLogDir())
            .Build());

        Log.Logger.Info("Bootloader Version " + WineBootloaderApp.Version);

        try
        {
            // With the default exception handler off, exceptions thrown by actions reach the catch
            // blocks below. Invoking also prints help or the parse errors when those actions
            // matched.
            var exitCode = await cliContext.InvokeAsync(new InvocationConfiguration { EnableDefaultExceptionHandler = false }, cancel).ConfigureAwait(false);
            // m_runAppId stays unset unless the app-run action ran during this invocation.
            return (stopAfterCommand, exitCode, otherArgs, m_runAppId);
        }
        catch (BootloaderCliException e)
        {
            Console.WriteLine("ERROR: " + e.Message);
            // A BootloaderCliException prints only its message, with no stack trace, and makes the
            // caller stop with -1.
            return (true, -1, null, null);
        }
        catch (Exception exception)
        {
            Console.WriteLine("ERROR: Unexpected error while processing cli command.");
            Console.WriteLine();
            Console.WriteLine(exception.ToString());

            return (true, -1, null, null);
        }
    }

    #endregion

    #region Available CLI Commands & Args

    /// <summary>
    /// Commands are yielded in this order and added to the root in the same order. The association
    /// and update commands appear only when their IsAvailable flags are true.
    /// </summary>
    private IEnumerable<Command> EnumerateAvailableCommands()
    {
        yield return CreateAppRunCommand();
        yield return CreateAppListCommand();
        yield return CreateAppAddCommand();
        yield return CreateAppRemoveCommand();

        yield return CreateAppInstallCommand();
        yield return CreateAppUninstallCommand();
        
        if (WineFileAssociations.IsAvailable)
        {
            yield return CreateAssociationsUpdateCommand();
            yield return CreateAssociationsRemoveCommand();
        }

        if (WineUpdater.IsAvailable)
        {
            yield return CreateUpdateCheckCommand();
            yield return CreateUpdateApplyCommand();
        }

        yield return CreateUninstallAllCommand();
        yield return CreateSaveSupportInfoCommand();

        yield return CreateExecCommand();

        yield return CreateTestSuiteCommand();
    }
    /// <summary>
    /// Prefixes the name and sets the action. Each symbol is then routed by its runtime type to the
    /// matching Command.Add overload, and a symbol of any other type is skipped. Example:
    /// "app-list" becomes "--runtime-app-list".
    /// </summary>
    private static Command CreateCommand(string name, string description, CommandLineAction action, params Symbol[] symbols)
    {
        Command command = new(BootloaderArgsPrefix + name, description)
        {
            Action = action
        };

        foreach (var symbol in symbols)
        {
            switch (symbol)
            {
                case Argument argument: command.Add(argument); break;
                case Option option: command.Add(option); break;
                case Command subCommand: command.Add(subCommand); break;
            }
        }

        return command;
    }

    // App Run

    public const string AppRunCommand = "app-run";

    /// <summary>
    /// Written by the app-run action and read back by HandleCliAsync after invocation.
    /// </summary>
    private string? m_runAppId = default!;

    private readonly Argument<string> m_appIdArg;

    private Command CreateAppRunCommand()
    {
        // StopAfterThis is false, so this action only records the id and the caller goes on to
        // launch. Example: "--runtime-app-run foo" gives stop = false and wellKnownAppId "foo".
        return CreateCommand(
            AppRunCommand, "Run the specified app",
            new BootloaderCliAction(context => m_runAppId = context.GetValue(m_appIdArg)!) { StopAfterThis = false },
            m_appIdArg);
    }

    // App List

    public const string AppListCommand = "app-list";

    /// <summary>
    /// Prints every app the config lists. The installer and URL lines appear only when those fields
    /// are non-empty.
    /// </summary>
    private void ListAvailableApps()
    {
        foreach (var app in IniFileUtil.EnumerateApps(m_config))
        {
            Console.WriteLine("App ID: " + app.wellKnownAppId);
            Console.WriteLine("    * Description: " + app.description);

            if (!String.IsNullOrEmpty(app.installer))
            {
                Console.WriteLine("    * Installer: " + app.installer);
            }

            if (!String.IsNullOrEmpty(app.url))
            {
                Console.WriteLine("    * Url: " + app.url);
            }
            
            Console.WriteLine();
        }
    }

    private Command CreateAppListCommand()
    {
        return CreateCommand(
            AppListCommand, "List available apps",
            new BootloaderCliAction(_ => ListAvailableApps()));
    }

    // App Add

    public const string AppAddCommand = "app-add";

    private readonly Option<string> m_addAppDescriptionOption;
    private readonly Option<string> m_addAppUrlOption;
    private readonly Option<string> m_addAppInstallerOption;

    /// <summary>
    /// Checks its inputs in order: app id, then description, then at least one of URL or installer.
    /// It then adds the app, writes the config to disk and prints the updated list. A failed check
    /// throws before the config is touched.
    /// </summary>
    private Command CreateAppAddCommand()
    {
        return CreateCommand(
            AppAddCommand, "Add an app",
            new BootloaderCliAction(
                context =>
                {
                    var appId = context.GetValue(m_appIdArg);
                    var description = context.GetValue(m_addAppDescriptionOption);
                    var url = context.GetValue(m_addAppUrlOption);
                    var installer = context.GetValue(m_addAppInstallerOption);

                    if (appId == null)
                    {
                        throw new BootloaderCliException("'" + m_appIdArg.Name + "' shall be specified");
                    }
                    
                    if (description == null)
                    {
                        throw new BootloaderCliException("'" + m_addAppDescriptionOption.Name + "' shall be specified");
                    }

                    if (url == null && installer == null)
                    {
                        throw new BootloaderCliException("Either '" + m_addAppUrlOption.Name + "' or '" + m_addAppInstallerOption.Name + "' shall be specified");
                    }
                    
                    // The change lives only in m_config until Write persists it.
                    IniFileUtil.AddApp(m_config, appId, description, url, installer);
                    IniFileUtil.Write(m_config);

                    Console.WriteLine("Added '" + appId + "'");
                    Console.WriteLine();
                    
                    ListAvailableApps();
                }),
            m_appIdArg, m_addAppDescriptionOption, m_addAppUrlOption, m_addAppInstallerOption);
    }

    // App Remove
    
    public const string AppRemoveCommand = "app-remove";

    /// <summary>
    /// The app is removed from the in-memory config, the config is written to disk, and the
    /// remaining apps are printed.
    /// </summary>
    private Command CreateAppRemoveCommand()
    {
        return CreateCommand(
            AppRemoveCommand, "Remove the specified app",
            new BootloaderCliAction(
                context =>
                {
                    var appId = context.GetValue(m_appIdArg);

                    if (appId == null)
                    {
                        throw new BootloaderCliException("'" + m_appIdArg.Name + "' shall be specified");
                    }

                    IniFileUtil.RemoveApp(m_config, appId);
                    IniFileUtil.Write(m_config);
                    
                    Console.WriteLine("Removed '" + appId + "'");
                    Console.WriteLine();

                    ListAvailableApps();
                }), m_appIdArg);
    }

    // App Install

    public const string AppInstallCommand = "app-install";

    private Option<bool> m_acceptEulaOption;
    private Option<bool> m_downloadLatestOption;


    /// <summary>
    /// Returns 1 and prints the EULA text when it is not accepted. It returns -1 on a failed or
    /// cancelled download or a failed install, and 0 on success. It throws BootloaderCliException
    /// for a missing id, an unknown app, a missing URL or a missing installer file. Used by
    /// app-install and by the test suite.
    /// </summary>
    private async Task<int> DoInstall(string? appId, bool acceptEula, bool downloadLatest, bool userApplicationsDir, CancellationToken cancel)
    {
        if (!acceptEula)
        {
            Console.WriteLine(EulaForm.EulaRawText);
            Console.WriteLine();
            Console.WriteLine();
            Console.WriteLine("Please accept EULA by specifying " + m_acceptEulaOption.Name);

            return 1;
        }
        
        if (appId == null)
        {
            throw new BootloaderCliException("'" + m_appIdArg.Name + "' shall be specified");
        }

        if (!IniFileUtil.GetApp(m_config, appId, out var appInfo))
        {
            throw new BootloaderCliException("'" + appId + "' app not found");
        }

        bool deleteInstaller = false;
        string? installer;

        // A download happens when it is forced or when the app has no local installer. Example:
        // installer empty with a URL set, so it downloads even without --download-latest.
        if (downloadLatest || String.IsNullOrEmpty(appInfo.installer))
        {
            if (String.IsNullOrEmpty(appInfo.url))
            {
                throw new BootloaderCliException("No download URL specified for app '" + appId + "'");
            }

            // This starts as a directory of a random name under the temp path, which no one else
            // can know beforehand. After a successful download it is replaced by the downloaded
            // file's full path.
            installer = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

            if (!Directory.Exists(installer))
            {
                Directory.CreateDirectory(installer);
            }

            // Marks that the temp folder belongs to this method and must be deleted on every exit
            // below.
            deleteInstaller = true;

            Log.Logger.Debug("Will download to " + installer + " from " + appInfo.url);

            try
            {
                // Cancellation of the download comes from this key-based source, not from the
                // cancel token passed to DoInstall.
                using var cancelSource = CliUtil.KeyCancellationSource();

                // The progress line is rewritten in place with "\r". Sizes are bytes / 1024 /
                // 1024, so 5,242,880 bytes shows as 5.00 MB.
                var file = await HttpDownloader.DownloadAsync(appInfo.url, installer, (downloaded, percentage) => Console.Write($"\r{percentage} %  ({downloaded / 1_024.0 / 1_024.0:F} MB)"), cancelSource.Token).ConfigureAwait(false);
                installer = file.FullName;

                // Ends the progress line so later output starts on a fresh line.
                Console.WriteLine();
                Console.WriteLine("Download completed");
            }
            catch (OperationCanceledException)
            {
                // installer still holds the download folder when the download threw.
                if (deleteInstaller) DirectoryUtil.DeleteRecursively(installer);

                // A cancelled download returns -1 without printing an error.
                return -1;
            }
            catch (Exception e)
            {
                // Other download failures print the URL and the exception message, and also return
                // -1.
                if (deleteInstaller) DirectoryUtil.DeleteRecursively(installer);

                Console.WriteLine("ERROR: Failed to download latest installer from URL: " + appInfo.url);
                Console.WriteLine("Hint: " + e.Message);

                return -1;
            }
        }
        else
        {
            if (String.IsNullOrEmpty(appInfo.installer))
            {
                throw new BootloaderCliException("No installer specified for app '" + appId + "'");
            }

            installer = appInfo.installer;
        }

        // Existence is checked on the path converted by WineUtil.FromNativePath, while
        // InstallerUtil receives the path unchanged.
        if (!File.Exists(WineUtil.FromNativePath(installer)))
        {
            throw new BootloaderCliException("Installer '" + installer + "' not found");
        }

        Console.WriteLine("Installing...");

        // A failed install does not throw. The file associations are still updated below before
        // the result is reported.
        var installerSuccess = await InstallerUtil.InstallAsync(installer, appInfo.description, cancel).ConfigureAwait(false);

        Console.WriteLine("Updating file associations...");

        await WineFileAssociations.UpdateAsync(m_config, true, userApplicationsDir, cancel).ConfigureAwait(false);

        // clean up temp directory before exiting
        if (deleteInstaller)
        {
            // After a download, installer is a file inside the random temp folder, so its
            // directory name is that folder and the whole folder is deleted.
            DirectoryUtil.DeleteRecursively(Path.GetDirectoryName(installer));
        }

        Console.WriteLine(installerSuccess ? "Installation completed successfully" : "Installation failed");

        return installerSuccess ? 0 : -1;
    }

    /// <summary>
    /// Passes the parsed id, the EULA flag, the download flag and the user-dir flag straight to
    /// DoInstall. Its return value becomes the exit code.
    /// </summary>
    private Command CreateAppInstallCommand()
    {
        return CreateCommand(
            AppInstallCommand, "Install app manually",
            new AsyncBootloaderCliAction((context, cancel) => DoInstall(context.GetValue(m_appIdArg), context.GetValue(m_acceptEulaOption), context.GetValue(m_downloadLatestOption), context.GetValue(UserApplicationsDirOption)!, cancel)),
            m_appIdArg, m_acceptEulaOption, m_downloadLatestOption, UserApplicationsDirOption);
    }

    // App Uninstall

    public const string AppUninstallCommand = "app-uninstall";

    /// <summary>
    /// Uninstalls by the app's description, then removes its file associations whatever the
    /// uninstall result was. Returns 0 or -1, and throws BootloaderCliException for a missing id or
    /// an unknown app.
    /// </summary>
    private async Task<int> DoUninstall(string? appId, CancellationToken cancel)
    {
        if (appId == null)
        {
            throw new BootloaderCliException("'" + m_appIdArg.Name + "' shall be specified");
        }

        if (!IniFileUtil.GetApp(m_config, appId, out var appInfo))
        {
            throw new BootloaderCliException("'" + appId + "' app not found");
        }

        Console.WriteLine("Uninstalling...");

        var installerSuccess = await InstallerUtil.UninstallAsync(appInfo.description, cancel).ConfigureAwait(false);

        Console.WriteLine("Removing file associations...");

        await WineFileAssociations.RemoveAsync(appId, appInfo.description, false, cancel).ConfigureAwait(false);

        Console.WriteLine(installerSuccess ? "Uninstallation completed successfully" : "Uninstallation failed");

        return installerSuccess ? 0 : -1;
    }

    private Command CreateAppUninstallCommand()
    {
        return CreateCommand(
            AppUninstallCommand, "Uninstall app manually",
            new AsyncBootloaderCliAction((context, cancel) => DoUninstall(context.GetValue(m_appIdArg), cancel)),
            m_appIdArg);
    }

    // Associations Update (hidden)

    public const string AssociationsUpdateCommand = "associations-update";

    /// <summary>
    /// Shared by the associations-update command and the test suite's recreation step.
    /// </summary>
    private async Task DoAssociationsUpdate(bool userApplicationsDir, CancellationToken cancel)
    {
        await WineFileAssociations.UpdateAsync(m_config, true, userApplicationsDir, cancel).ConfigureAwait(false);

        Console.WriteLine();
        Console.WriteLine("A logoff / login might be required to refresh the icons.");
    }

    private Command CreateAssociationsUpdateCommand()
    {
        return CreateCommand(
            AssociationsUpdateCommand, "Update file associations of installed apps",
            new AsyncBootloaderCliAction((context, cancel) => DoAssociationsUpdate(context.GetValue(UserApplicationsDirOption)!, cancel)),
            UserApplicationsDirOption);
    }

    // Associations Removed (hidden)

    public const string AssociationsRemoveCommand = "associations-cleanup";

    /// <summary>
    /// Shared by the associations-cleanup command and the test suite's removal step.
    /// </summary>
    private async Task DoAssociationsRemove(CancellationToken cancel)
    {
        await WineFileAssociations.CleanupAsync(m_config, true, cancel).ConfigureAwait(false);

        Console.WriteLine();
        Console.WriteLine("A logoff / login might be required to refresh the icons.");
    }

    private Command CreateAssociationsRemoveCommand()
    {
        return CreateCommand(
            AssociationsRemoveCommand, "Remove all file associations",
            new AsyncBootloaderCliAction((_, cancel) => DoAssociationsRemove(cancel))).SetHidden();
    }

    // Update Check

    public const string UpdateCheckCommand = "update-check";

    /// <summary>
    /// The exit code doubles as the result: 1 when an update is available, 0 when none is, and -1
    /// on a WineUpdaterException. Other exceptions reach the catch-all in HandleCliAsync.
    /// </summary>
    private Command CreateUpdateCheckCommand()
    {
        return CreateCommand(
            UpdateCheckCommand, "Check if a an update of the runtime is available",
            new AsyncBootloaderCliAction(async (_, cancel) =>
            {
                try
                {
                    var updateAvailable = await WineUpdater.CheckForUpdateAsync(false, IniFileUtil.GetUpdateUrl(m_config), cancel).ConfigureAwait(false);
                    Console.WriteLine(updateAvailable ? "An update of the runtime is available" : "No runtime update available");
                    return updateAvailable ? 1 : 0;
                }
                catch (WineUpdaterException e)
                {
                    Console.WriteLine("ERROR: Failed to check for update");
                    Console.WriteLine("Reason: " + e.Message);
                    return -1;
                }
            }));
    }

    // Update Apply

    public const string UpdateApplyCommand = "update-apply";

    /// <summary>
    /// Returns 0 once UpdateAsync completes. A WineUpdaterException prints the reason and returns
    /// -1.
    /// </summary>
    private Command CreateUpdateApplyCommand()
    {
        return CreateCommand(
            UpdateApplyCommand, "Update the runtime",
            new AsyncBootloaderCliAction(async (_, cancel) =>
            {
                try
                {
                    await WineUpdater.UpdateAsync(false, IniFileUtil.GetUpdateUrl(m_config), cancel).ConfigureAwait(false);
                    return 0;
                }
                catch (WineUpdaterException e)
                {
                    Console.WriteLine("ERROR: Failed to update");
                    Console.WriteLine("Reason: " + e.Message);
                    return -1;
                }
            }));
    }

    // Uninstall All

    public const string UninstallAllCommand = "uninstall-all";

    /// <summary>
    /// Association cleanup runs first, while the settings and runtime folders still exist. The two
    /// folders are deleted only after it.
    /// </summary>
    private Command CreateUninstallAllCommand()
    {
        return CreateCommand(
            UninstallAllCommand, "Remove settings, apps, associations, etc. (except the package itself)",
            new AsyncBootloaderCliAction(
                async (_, cancel) =>
                {
                    await WineFileAssociations.CleanupAsync(m_config, true, cancel).ConfigureAwait(false);

                    // The settings folder holds the settings and the list of apps; the runtime
                    // folder holds the apps' data and the logs. The package itself lies elsewhere
                    // and stays.
                    var settingsDir = SpecialFolders.GetAppDataPath();
                    // Passed to DeleteRecursively so a path that fails to delete is reported as a
                    // warning on the console.
                    Action<string, Exception> warn = (path, e) => Console.WriteLine($"WARNING: Failed to delete {path} (Reason: {e.Message})");
                    DirectoryUtil.DeleteRecursively(settingsDir, warn);
                    // GetRuntimeDir yields a native path, which is converted with FromNativePath
                    // for deletion and printed in native form below.
                    DirectoryUtil.DeleteRecursively(WineUtil.FromNativePath(WineUtil.GetRuntimeDir()!), warn);

                    Console.WriteLine("Removed " + WineUtil.ToNativePath(settingsDir));
                    Console.WriteLine("Removed " + WineUtil.ToNativePath(WineUtil.GetRuntimeDir()));
                    Console.WriteLine();
                    Console.WriteLine("A logoff / login might be required to refresh the icons.");
                }));
    }

    // Save Support Info

    public const string SaveSupportInfoCommand = "save-support-info";

    private readonly Argument<string> m_supportInfoPath;

    private Command CreateSaveSupportInfoCommand()
    {
        return CreateCommand(
            SaveSupportInfoCommand, "Save support info zip file",
            new AsyncBootloaderCliAction(
                async (context, cancel) =>
                {
                    // Without an argument the default home-relative path is used. Either path goes
                    // through WineUtil.FromNativePath before the file system is checked.
                    var zipArg = context.GetValue(m_supportInfoPath) ?? "~/pelrivia-runtime-support-info.zip";
                    var supportInfoPath = WineUtil.FromNativePath(zipArg);

                    if (File.Exists(supportInfoPath))
                    {
                        Console.WriteLine("WARNING: File " + zipArg + " already exists");
                        // An existing file is left untouched, and the command returns 1 instead of
                        // overwriting it.
                        return 1;
                    }

                    // Any exception from saving is caught here, and its message is printed with
                    // exit code -1.
                    try
                    {
                        await SupportInfoUtil.SaveAsync(supportInfoPath, cancel).ConfigureAwait(false);

                        Console.WriteLine("Support info saved to " + supportInfoPath);
                        return 0;
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("ERROR: Failed saving support info to " + supportInfoPath);
                        Console.WriteLine("Reason: " + ex.Message);
                        return -1;
                    }
                }), m_supportInfoPath);
    }

    // Exec Magic

    public const string ExecCommand = "exec";

    private readonly Argument<string> m_execArg;

    /// <summary>
    /// Splits the command at the first space only. "winecfg /v" gives fileName "winecfg" and
    /// arguments "/v". With no space, or a space at position 0, the whole string is the file name.
    /// The process is awaited, and the command exits with 0 whatever the process returned.
    /// </summary>
    private Command CreateExecCommand()
    {
        return CreateCommand(
            ExecCommand, "Execute command in Wine",
            new BootloaderCliAction(
                context =>
                {
                    var commandLine = context.GetValue(m_execArg);

                    if (commandLine == null)
                    {
                        throw new BootloaderCliException("'" + m_execArg.Name + "' shall be specified");
                    }

                    var fileName = commandLine;
                    var arguments = String.Empty;

                    var spacePos = fileName.IndexOf(' ');

                    if (spacePos > 0)
                    {
                        fileName = commandLine[..spacePos];
                        arguments = commandLine[(spacePos + 1)..];
                    }

                    Console.WriteLine("Executing '" + fileName + " " + arguments + "'");

                    // With UseShellExecute false the file is started directly as an executable,
                    // not through a shell.
                    var processStartInfo = new ProcessStartInfo(fileName, arguments) { UseShellExecute = false };
                    // The working directory is the program's folder; for "winecfg /v" it is empty.
                    processStartInfo.WorkingDirectory = Path.GetDirectoryName(fileName) ?? "";

                    using var process = Process.Start(processStartInfo);
                    // Process.Start can return null, and the null-conditional call covers that
                    // before waiting.
                    process?.WaitForExit();
                }), m_execArg).SetHidden();
    }

    // Test Suite

    public const string TestSuiteCommand = "test-suite";

    /// <summary>
    /// An end-to-end check that needs a fresh install. It aborts if any configured app already has
    /// a shortcut, then works on the app with id "bta": install with the EULA accepted and a forced
    /// download, check the shortcut and associations, remove and recreate the associations,
    /// uninstall, and confirm the associations are gone. Aborts only print, and the action still
    /// exits with 0.
    /// </summary>
    private Command CreateTestSuiteCommand()
    {
        return CreateCommand(
            TestSuiteCommand, "Run test suite",
            new AsyncBootloaderCliAction(async (context, cancel) =>
            {
                //Discover Installed Apps
                foreach (var app in IniFileUtil.EnumerateApps(m_config))
                {
                    if (ShortcutUtil.FindAppShortcut(app.description, out string _))
                    {
                        Console.WriteLine($"ERROR: Test suite must be run on a fresh install, but {app.description} is installed. Aborting.");
                        return;
                    }
                }

                // Get the 'bta' app
                var btaApps = from app in IniFileUtil.EnumerateApps(m_config)
                              where app.wellKnownAppId == "bta"
                              select app;


                // Testing Install
                var btaApp = btaApps.FirstOrDefault();
                // FirstOrDefault returns the default tuple when no app matches, and comparing with
                // default detects that case.
                if (btaApp == default)
                {
                    Console.WriteLine("ERROR: No apps found in the configuration. Aborting.");
                    return;
                }
                
                PrintTestHeader("Testing Install...");

                // DoInstall may also throw BootloaderCliException, which ends the suite through
                // the catch in HandleCliAsync.
                if (await DoInstall(btaApp.wellKnownAppId, true, true, false, cancel).ConfigureAwait(false) != 0)
                {
                    Console.WriteLine("ERROR: Install failed for " + btaApp.wellKnownAppId + ". Aborting.");
                    return;
                }
                PrintTestResult(true);

                //Testing For Shortcut / Assoc Presence
                PrintTestHeader("Trying to find Shortcut and associations for installed app...");

                // A missing shortcut or association is only reported here, and the suite continues
                // with the removal step.
                if (!ShortcutUtil.FindAppShortcut(btaApp.description, out _))
                {
                    Console.WriteLine("Did not find shortcut for " + btaApp.description + ". Attempting Uninstall.");
                }
                else
                {
                    Console.WriteLine("Shortcut found");
                }
                if (!WineFileAssociations.AreAssociationsCreated(btaApp.wellKnownAppId, btaApp.description))
                {
                    Console.WriteLine("Did not find associations for " + btaApp.description + ". Attempting Uninstall");
                }
                else
                {
                    Console.WriteLine("Associations found");
                }

                // Testing Removal of Shortcut / Assoc
                PrintTestHeader("Trying to remove associations and shortcuts...");
                Console.WriteLine();

                await DoAssociationsRemove(cancel).ConfigureAwait(false);

                Console.WriteLine();
                // This step succeeds when no associations remain for the app after cleanup.
                PrintTestResult(!WineFileAssociations.AreAssociationsCreated(btaApp.wellKnownAppId, btaApp.description));

                // Testing Recreation of Shortcut / Assoc
                PrintTestHeader("Trying to create associations and shortcuts...");
                Console.WriteLine();

                await DoAssociationsUpdate(false, cancel).ConfigureAwait(false);
                Console.WriteLine();
                // This step succeeds when update has recreated the associations for the app.
                PrintTestResult(WineFileAssociations.AreAssociationsCreated(btaApp.wellKnownAppId, btaApp.description));

                //Test App Uninstall
                PrintTestHeader("Testing uninstall...");

                if (await DoUninstall(btaApp.wellKnownAppId, cancel).ConfigureAwait(false) != 0)
                {
                    Console.WriteLine("ERROR: Uninstall Failed for " + btaApp.wellKnownAppId + ". Aborting.");
                    return;
                }

                // After a successful uninstall, remaining associations are treated as a failure of
                // the whole run.
                if (WineFileAssociations.AreAssociationsCreated(btaApp.wellKnownAppId, btaApp.description))
                {
                    Console.WriteLine("ERROR: App uninstalled, but associations were not removed for " + btaApp.wellKnownAppId + ". Aborting.");
                    return;
                }

                PrintTestResult(true);

            })).SetHidden();
    }

    /// <summary>
    /// Prints a separator line and then the step name, so each test step starts a visible block.
    /// </summary>
    internal static void PrintTestHeader(string description)
    {
        Console.WriteLine("============================");
        Console.WriteLine(description);
    }

    internal static void PrintTestResult(bool success) => Console.WriteLine(success ? "Success" : "Failed");


    #endregion

    /// <summary>
    /// A single static instance is shared by app-install and associations-update. Its name has no
    /// prefix, which is fine because the removal loop only touches the root's options. It is hidden
    /// when WineFileAssociations says the choice is not relevant.
    /// </summary>
    public static Option<bool> UserApplicationsDirOption = new Option<bool>("--user-dir")
    {
        Description = "Create app launchers in the current user Applications directory instead of system directory",
        Hidden = !WineFileAssociations.IsUserApplicationsDirArgRelevant
    };

    /// <summary>
    /// Marks user-facing errors. HandleCliAsync prints them as "ERROR: " plus the message and
    /// returns -1.
    /// </summary>
    private class BootloaderCliException : ApplicationException
    {
        public BootloaderCliException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Lets StopAfterCommand read the stop flag from both the synchronous and the asynchronous
    /// action classes.
    /// </summary>
    private interface IBootloaderCliAction
    {
        bool StopAfterThis { get; init; }
    }

    /// <summary>
    /// Defaults to stopping after it runs. Only app-run sets StopAfterThis to false.
    /// </summary>
    private class BootloaderCliAction : SynchronousCommandLineAction, IBootloaderCliAction
    {
        public bool StopAfterThis { get; init; } = true;

        private readonly Func<ParseResult, int> m_action;

        /// <summary>
        /// Adapts a void action to return exit code 0.
        /// </summary>
        internal BootloaderCliAction(Action<ParseResult> action)
        {
            m_action = ctx =>
            {
                action(ctx);
                return 0;
            };
        }

        /// <summary>
        /// Uses the supplied exit code as it is.
        /// </summary>
        internal BootloaderCliAction(Func<ParseResult, int> action)
        {
            m_action = action;
        }

        public override int Invoke(ParseResult context)
        {
            return m_action(context);
        }
    }

    /// <summary>
    /// The async counterpart of BootloaderCliAction, also stopping by default. The invocation's
    /// cancellation token is passed through to the wrapped function.
    /// </summary>
    private class AsyncBootloaderCliAction : AsynchronousCommandLineAction, IBootloaderCliAction
    {
        public bool StopAfterThis { get; init; } = true;

        private readonly Func<ParseResult, CancellationToken, Task<int>> m_action;

        /// <summary>
        /// A plain Task result is mapped to exit code 0 once it completes.
        /// </summary>
        internal AsyncBootloaderCliAction(Func<ParseResult, CancellationToken, Task> action)
        {
            m_action = async (ctx, cancel) =>
            {
                await action(ctx, cancel).ConfigureAwait(false);
                return 0;
            };
        }

        internal AsyncBootloaderCliAction(Func<ParseResult, CancellationToken, Task<int>> action)
        {
            m_action = action;
        }

        public override async Task<int> InvokeAsync(ParseResult context, CancellationToken cancellationToken = default)
        {
            return await m_action(context, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// True for help, for parse errors and for any bootloader action whose StopAfterThis is true.
    /// The root's own action and app-run yield false, and the caller then launches.
    /// </summary>
    private static bool StopAfterCommand(ParseResult cliContext)
    {
        return cliContext.Action is HelpAction ||
               cliContext.Action is ParseErrorAction ||
               (cliContext.Action is IBootloaderCliAction { StopAfterThis: true });
    }
}
