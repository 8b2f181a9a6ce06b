/*
 * Prepares the Wine environment, works out which configured application to run, installs it when
 * needed and launches it. Main blocks on AsyncMain, which creates special folders, patches
 * registry values, reads the INI config and lets the CLI handler end the run early. Otherwise it
 * installs a WinForms synchronization context and posts HandleUiAsync to the message loop that
 * Application.Run starts. HandleUiAsync picks an app id, downloads or reuses an installer,
 * installs behind a EULA dialog, and launches the app shortcut through RunEntryPointAsync, which
 * also runs a background update check. Leaving HandleUiAsync by any path calls Application.Exit
 * and ends the loop.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.AccessControl;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;
using WineBootloader.Ui;
using WineBootloader.Utils;
using WineBootloader.Utils.Ini;

namespace WineBootloader;

public static class WineBootloaderApp
{
  /// <summary>
  /// Exit code returned when an exception escapes startup.
  /// </summary>
  public const int FailCode = -1;

  /// <summary>
  /// Blocks on AsyncMain and returns its code; the attribute makes the entry thread a
  /// single-threaded apartment, which WinForms dialogs need.
  /// </summary>
  [STAThread]
  public static int Main(string[] args) => AsyncMain(args).Result;

  private static async Task<int> AsyncMain(string[] args)
  {
    try
    {
      // Folders and registry values are prepared on every start, before the config is read and
      // before any installer could read those values.
      SetupSpecialFolders();

      WorkaroundMsiExecExpansion();
      WorkaroundWindowsRegistryVersion();

      var config = IniFileUtil.Read();

      // The CLI handler can finish the run itself (earlyExit with its own code); otherwise it
      // hands on the remaining args and an optional app id for the UI path.
      var (earlyExit, earlyExitCode, earlyExitArgs, cliAppId) = await new WineBootloaderCli(config).HandleCliAsync(args).ConfigureAwait(true);
      if (earlyExit)
        return earlyExitCode;

      // Must run before any form is created, because WinForms rejects
      // SetCompatibleTextRenderingDefault once a window exists.
      InitializeApplication();

      // Installed so the posted callback, and its awaits that use ConfigureAwait(true), resume on
      // this UI thread.
      using var sc = new WindowsFormsSynchronizationContext();
      SynchronizationContext.SetSynchronizationContext(sc);
      try
      {
        // Post only queues the callback; it runs once Application.Run starts pumping messages, and
        // the loop has no main form, so it lasts until HandleUiAsync calls Application.Exit.
        sc.Post(HandleUiAsync, new UiState(config, cliAppId, earlyExitArgs));

        Application.Run();
        // A normal loop end returns 0 even when the app was not launched; those failures are
        // reported through dialogs instead.
        return 0;
      }
      finally
      {
        SynchronizationContext.SetSynchronizationContext(null);
      }
    }
    catch (Exception e)
    {
      // Any exception escaping startup, including from config reading and the CLI stage, is
      // reported and mapped to FailCode.
      ErrorReporting.ReportStartupProblem(e);
      return FailCode;
    }
    finally
    {
      // Runs on every path, including an early CLI exit.
      Log.Close();
    }
  }

  private static void InitializeApplication()
  {
    // UI-thread exceptions propagate instead of showing the default WinForms exception dialog.
    Application.SetUnhandledExceptionMode(UnhandledExceptionMode.ThrowException);
    Application.SetCompatibleTextRenderingDefault(false);
    Application.EnableVisualStyles();

    // Set only after the CLI stage, so problems reported before this point are reported with Ui
    // still false.
    ErrorReporting.Ui = true;

    // Waits synchronously before the UI callback is posted, so telemetry info is in place before
    // anything is installed or launched.
    InitializeTelemetryInfo().Wait();
  }

  private static async Task InitializeTelemetryInfo()
  {
    var runtimeInfo = await OsUtil.GetRuntimeInfoAsync(OsUtil.DetermineOs()).ConfigureAwait(false);
    WineUtil.InitTelemetryInfo(runtimeInfo.SerializeToJson());
  }

  /// <summary>
  /// Signature matches SendOrPostCallback, so it is async void. The order is: choose app, validate
  /// its config, check the shortcut, install if needed, set up USB, launch.
  /// </summary>
  private static async void HandleUiAsync(object stateObj)
  {
    // Disposed at every return, including returns after awaits, which calls Application.Exit and
    // ends the message loop.
    using var exitApp = new ActionOnDispose(Application.Exit);

    var (config, cliAppId, args) = (UiState)stateObj;

    // False only when the selection dialog is not confirmed; the app then exits without a message.
    if (!SelectAppId(config, ref cliAppId, out var usedSelectUi, out var checkUpdate))
      return;

    // Can still be null after a confirmed selection dialog if no id was chosen there.
    if (cliAppId is null)
    {
      ErrorReporting.ReportProblem(
        "No application selected.\n\n" +
        "Use arg --runtime-help to review commands for fixing the configuration.",
        showErrorDetails: true,
        caption: "Error",
        buttons: MessageBoxButtons.OK,
        icon: MessageBoxIcon.Warning);
      return;
    }

    if (!IniFileUtil.GetApp(config, cliAppId, out var appInfo))
    {
      ErrorReporting.ReportProblem(
        $"No valid configuration for the app '{cliAppId}'.\n\n" +
        "Use arg --runtime-app-list to review available applications.",
        showErrorDetails: true,
        caption: "Error",
        buttons: MessageBoxButtons.OK,
        icon: MessageBoxIcon.Warning);
      return;
    }

    // With a shortcut whose target is missing, the user is asked whether to reinstall: No exits,
    // Yes falls through to installation. A valid shortcut skips installation, and no shortcut goes
    // straight to it.
    if (ShortcutUtil.FindAppShortcut(appInfo.description, out var appShortcutFile) && !File.Exists(appShortcutFile)
                                                                                && ErrorReporting.ReportProblem(
                                                                                  $"The software {appInfo.description} seems installed but the app shortcut points to an invalid location.\n\n" +
                                                                                  "Would you like to try running the installer again?",
                                                                                  showErrorDetails: false,
                                                                                  caption: "Invalid Shortcut",
                                                                                  buttons: MessageBoxButtons.YesNo,
                                                                                  icon: MessageBoxIcon.Warning) != DialogResult.Yes)
      return;

    // Reached when no shortcut was found or the user agreed to reinstall; File.Exists is false for
    // a null path.
    if (!File.Exists(appShortcutFile))
    {
      // The download folder is deleted when this DownloadedFile is disposed at the end of this
      // block, after installation.
      using var installerFile = await DownloadLatestAsync(appInfo.url, appInfo.description, appInfo.installer).ConfigureAwait(true);

      // Falls back to the bundled installer when there is no URL, the user declined the download,
      // or the download was cancelled or failed, since LocalFilePath is null in those cases.
      var installerPath = installerFile?.LocalFilePath ?? appInfo.installer;

      // The existence check uses the path converted from native form, while InstallAsync receives
      // the unconverted path.
      if (installerPath == null || !File.Exists(WineUtil.FromNativePath(installerPath)))
      {
        ErrorReporting.ReportProblem(
          "No installer available.",
          showErrorDetails: true,
          caption: "Error",
          buttons: MessageBoxButtons.OK,
          icon: MessageBoxIcon.Warning);
        return;
      }

      using (var eulaForm = new EulaForm(appInfo.description))
        if (eulaForm.ShowDialog() != DialogResult.OK)
          return;

      using (WaitForm.Show("Installing..."))
        if (!await InstallerUtil.InstallAsync(installerPath, appInfo.description).ConfigureAwait(true))
        {
          ErrorReporting.ReportStartupProblem("App installation failed");
          return;
        }

      await WineFileAssociations.UpdateAsync(config).ConfigureAwait(true);

      // Looked up again because the installer is expected to create the shortcut; this overwrites
      // appShortcutFile.
      if (!ShortcutUtil.FindAppShortcut(appInfo.description, out appShortcutFile))
      {
        ErrorReporting.ReportStartupProblem("App shortcut not found");
        return;
      }
    }

    // Also covers a re-found shortcut whose target does not exist.
    if (!File.Exists(appShortcutFile))
    {
      ErrorReporting.ReportStartupProblem("App entrypoint not found");
      return;
    }

    // Runs before every launch, whether or not an install just happened.
    WineUsbSetup.Execute();

    await RunEntryPointAsync(appShortcutFile, args, usedSelectUi, config, checkUpdate).ConfigureAwait(true);
  }

  private static void SetupSpecialFolders()
  {
    var homeDir = WineUtil.GetUserHomeDir();

    Log.Logger.Debug($"%WINEHOMEDIR% = {homeDir}");
    // Without a home directory no folders are created.
    if (string.IsNullOrEmpty(homeDir))
      return;

    Log.Logger.Debug($"%RUNTIMEDATADIR% = {WineUtil.GetRuntimeDataDir()}");

    // Each failed folder is logged and skipped; the outer catch covers failures while enumerating
    // the folders.
    try
    {
      // make sure special folders exist
      foreach (var path in EnumerateDependentFolders())
        if (!Directory.Exists(path))
          try
          {
            Directory.CreateDirectory(path);
            Log.Logger.Debug($"Created {path}");
          }
          catch (Exception e)
          {
            Log.Logger.Debug(e, $"Failed to create {path}");
          }
    }
    catch (Exception e)
    {
      Log.Logger.Debug(e, "Failed while creating directories");
    }
  }

  /// <summary>
  /// Points the HKLM ProgramFilesDir values at folders under the runtime data directory, so
  /// program-files paths read from the registry resolve there. Skipped when there is no data dir or
  /// the key cannot be opened; errors are only logged.
  /// </summary>
  private static void WorkaroundMsiExecExpansion()
  {
    try
    {
      var dataDir = WineUtil.GetRuntimeDataDir();
      if (dataDir == null)
        return;

      using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion", RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.WriteKey))
      {
        if (key == null)
          return;

        var programFilesDir = Path.Combine(dataDir, "Program Files");
        var programFilesX86Dir = Path.Combine(dataDir, "Program Files (x86)");

        key.SetValue("ProgramFilesDir", programFilesDir);
        key.SetValue("ProgramFilesDir (x86)", programFilesX86Dir);
        Log.Logger.Debug($"Set ProgramFilesDir to '{programFilesDir}'");
        Log.Logger.Debug($"Set ProgramFilesDir (x86) to '{programFilesX86Dir}'");
      }
    }
    catch (Exception e)
    {
      Log.Logger.Debug(e, "Failed doing msiexec workaround");
    }
  }

  /// <summary>
  /// Forces the Windows NT CurrentVersion values to 10.0 build 16299 whenever they report anything
  /// else. Example: CurrentBuild "19041" is above 16299, so all five values are rewritten.
  /// </summary>
  private static void WorkaroundWindowsRegistryVersion()
  {
    if (!IsWindowsRegistryVersionTooHigh())
      return;

    using (var kernelKey = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows NT\\CurrentVersion", true))
    {
      kernelKey.SetValue("CurrentMajorVersionNumber", 10);
      kernelKey.SetValue("CurrentMinorVersionNumber", 0);
      kernelKey.SetValue("CurrentVersion", "10.0");
      kernelKey.SetValue("CurrentBuild", "16299");
      kernelKey.SetValue("CurrentBuildNumber", "16299");
    }

    return;

    static bool IsWindowsRegistryVersionTooHigh()
    {
      using (var kernelKey = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows NT\\CurrentVersion"))
      {
        const int winMaxBuildNumber = 16299;

        // Missing or non-numeric build strings become int.MaxValue, so they count as too high and
        // trigger the rewrite.
        var curBuild = int.TryParse(kernelKey.GetValue("CurrentBuild") as string, out var parsedBuild) ? parsedBuild : int.MaxValue;
        var curBuildNumber = int.TryParse(kernelKey.GetValue("CurrentBuildNumber") as string, out var parsedBuildNumber) ? parsedBuildNumber : int.MaxValue;

        var curMajorVersionNumber = (int?)kernelKey.GetValue("CurrentMajorVersionNumber");
        var curMinorVersionNumber = (int?)kernelKey.GetValue("CurrentMinorVersionNumber");
        var curVersion = (string)kernelKey.GetValue("CurrentVersion");

        // Any single mismatch triggers the rewrite; 10, 0, "10.0" with a lower build such as
        // "15063" returns false and is left unchanged.
        if (curMajorVersionNumber != 10 || curMinorVersionNumber != 0 || curVersion != "10.0" || curBuild > winMaxBuildNumber || curBuildNumber > winMaxBuildNumber)
          return true;

        return false;
      }
    }
  }

  /// <summary>
  /// Collected into a list so one failing folder lookup does not stop the rest; the temp path is
  /// added last.
  /// </summary>
  private static IEnumerable<string> EnumerateDependentFolders()
  {
    var folders = new List<string>();

    foreach (var specialFolder in EnumerateSpecialFolders())
      try
      {
        // DoNotVerify returns the path even when the folder is absent, which the caller needs in
        // order to create it.
        var specialFolderPath = Environment.GetFolderPath(specialFolder, Environment.SpecialFolderOption.DoNotVerify);
        folders.Add(specialFolderPath);
      }
      catch (Exception e)
      {
        Log.Logger.Debug(e, $"Failed to get special folder {specialFolder}");
      }

    folders.Add(Path.GetTempPath());

    return folders;
  }

  private static IEnumerable<Environment.SpecialFolder> EnumerateSpecialFolders()
  {
    yield return Environment.SpecialFolder.ApplicationData;
    yield return Environment.SpecialFolder.LocalApplicationData;
    yield return Environment.SpecialFolder.CommonApplicationData;
    yield return Environment.SpecialFolder.ProgramFiles;
    yield return Environment.SpecialFolder.ProgramFilesX86;
    yield return Environment.SpecialFolder.Personal;
    yield return Environment.SpecialFolder.UserProfile;
    yield return Environment.SpecialFolder.DesktopDirectory;
    yield return Environment.SpecialFolder.Personal;
    yield return Environment.SpecialFolder.CommonStartMenu;
    yield return Environment.SpecialFolder.StartMenu;
  }

  /// <summary>
  /// usedSelectUi is true only when no id came from the CLI. checkUpdate is true for a CLI id, or
  /// when the selection form did not already notify about an update.
  /// </summary>
  private static bool SelectAppId(IniFile config, ref string? appId, out bool usedSelectUi, out bool checkUpdate)
  {
    usedSelectUi = appId == null;

    checkUpdate = appId != null;
    if (usedSelectUi)
    {
      using var selectAppForm = new SelectAppForm(config);

      if (selectAppForm.ShowDialog() != DialogResult.OK)
        return false;

      appId = selectAppForm.SelectedAppId;
      checkUpdate |= !selectAppForm.UpdateNotified;
    }

    return true;
  }

  /// <summary>
  /// Returns null when there is no URL, or when a bundled installer exists and the user declines
  /// the download. Otherwise it retries until success, cancellation or a declined retry.
  /// </summary>
  private static async Task<DownloadedFile?> DownloadLatestAsync(string? url, string description, string? installer)
  {
    if (string.IsNullOrEmpty(url))
      return null;

    if (!string.IsNullOrEmpty(installer))
      if (MessageBox.Show(
            $"The software {description} will be installed.\n\n" +
            "Would you like to download the latest version instead of using the bundled version?",
            "Download Latest",
            MessageBoxButtons.YesNo,
            MessageBoxIcon.Information) != DialogResult.Yes)
        return null;

    // One random folder per call, reused across retries and emptied at the start of each attempt
    // so a failed try leaves no partial files.
    var tempPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    string? installerPath = null;
    while (true)
    {
      // clean up temp path
      DirectoryUtil.DeleteRecursively(tempPath);
      if (!Directory.Exists(tempPath))
        Directory.CreateDirectory(tempPath);

      try
      {
        using var cancelSource = new CancellationTokenSource();
        using var progressDialog = new DownloadProgressForm(description);

        progressDialog.Show();
        // Closing the progress dialog cancels the download.
        progressDialog.Closed += (_, _) => cancelSource.Cancel();

        // Bytes are shown in MiB: 5,242,880 bytes become 5.0.
        var downloadedInstaller = await HttpDownloader.DownloadAsync(url, tempPath, (bytes, percent) => { progressDialog.UpdateProgress(percent, bytes / 1024d / 1024d); }, cancelSource.Token).ConfigureAwait(true);

        // A dialog closed just as the download finishes still counts as a cancellation.
        cancelSource.Token.ThrowIfCancellationRequested();
        installerPath = downloadedInstaller.FullName;
        break;
      }
      catch (OperationCanceledException)
      {
        // Cancelling leaves installerPath null, so the caller falls back to the bundled installer.
        break;
      }
      catch (Exception e)
      {
        if (ErrorReporting.ReportProblem(
              $"Failed to download latest installer from URL:\n{url}\n\nWould you like to retry?",
              e,
              false,
              caption: "Download error",
              buttons: MessageBoxButtons.RetryCancel,
              icon: MessageBoxIcon.Warning) != DialogResult.Retry)
        {
          break;
        }
      }
    }

    // The folder is returned even with a null path, so disposing still deletes it.
    return new DownloadedFile(installerPath, tempPath);
  }

  private static async Task RunEntryPointAsync(string entrypointFilePath, IEnumerable<string> args, bool usedSelectUi, IniFile config, bool checkUpdate)
  {
    WaitForm? waitForm = usedSelectUi ? WaitForm.Show("Loading application...") : null;
    try
    {
      // Each argument passes through WineUtil.TranslateFilePath before joining.
      var translatedArgs = CliUtil.JoinArgs(args.Select(WineUtil.TranslateFilePath));
      var procInfo = new ProcessStartInfo(entrypointFilePath, translatedArgs)
      {
        UseShellExecute = false,
        WorkingDirectory = Path.GetDirectoryName(entrypointFilePath)
      };

      Log.Logger.Info($"Launching {entrypointFilePath} {translatedArgs}");

      // The update check starts before launch and runs alongside the app.
      var updateCheckTask = WineUpdater.BackgroundCheckForUpdateAsync(IniFileUtil.GetUpdateUrl(config));

      using var popupCancellation = new CancellationTokenSource();

      // Start popup if update check indicates update available
      _ = updateCheckTask.ContinueWith(async t =>
      {
        if (t.IsFaulted)
        {
          Log.Logger.Debug(t.Exception, "Update check failed");
          return;
        }

        if (!t.Result)
          return;

        try
        {
          await Task.Delay(TimeSpan.FromSeconds(30), popupCancellation.Token).ConfigureAwait(true);
          if (checkUpdate)
          {
            Log.Logger.Debug("Showing update available popup");
            new UpdateAvailableForm(config).Show();
          }
        }
        catch (OperationCanceledException)
        {
          Log.Logger.Debug("Update notification cancelled");
        }
      }, TaskScheduler.FromCurrentSynchronizationContext()).Unwrap();

      using var process = Process.Start(procInfo);

      if (process == null)
      {
        ErrorReporting.ReportStartupProblem($"Failed to start entrypoint '{entrypointFilePath}'.");
        return;
      }

      try
      {
        // Polls with a 1 ms wait and 50 ms delays until the process is idle; WaitForInputIdle
        // throws for a process without a graphical interface, which leads to the catch.
        while (!process.WaitForInputIdle(1))
          await Task.Delay(TimeSpan.FromMilliseconds(50));
      }
      catch
      {
        // Only users who came through the selection UI are told. Cancel kills the process;
        // otherwise the code goes on to wait for its exit.
        if (usedSelectUi && MessageBox.Show(
              "The application has been started but doesn't have a user interface.\n" +
              " It will continue in the background until completion.",
              "No User Interface",
              MessageBoxButtons.OKCancel,
              MessageBoxIcon.Information) == DialogResult.Cancel)
        {
          waitForm?.Close();
          if (!process.HasExited)
            process.Kill();
          return;
        }
      }

      waitForm?.Close();

      var exitCode = await ProcessUtil.WaitForExitAsync(process).ConfigureAwait(false);

      var prematureExit = false;
      try
      {
        // Premature means a nonzero exit code with at most 2 s of CPU time: exit 1 after 0.5 s
        // counts, exit 1 after 10 s does not. If CPU time cannot be read, the exit is not treated
        // as premature.
        prematureExit = exitCode != 0 && process.TotalProcessorTime <= TimeSpan.FromSeconds(2);
      }
      catch (Exception e)
      {
        Log.Logger.Debug(e, "Failed to check process CPU time");
      }

      if (prematureExit)
      {
        // Stops the delayed popup so only the premature-exit prompt is shown.
        popupCancellation.Cancel();

        var updateAvailable = false;
        try
        {
          // Awaits the same update task; a failed check counts as no update.
          updateAvailable = await updateCheckTask.ConfigureAwait(false);
        }
        catch (Exception e)
        {
          Log.Logger.Debug(e, "Update check failed during premature exit handling");
        }

        if (updateAvailable
            && MessageBox.Show(
                 "The application seems to have exited prematurely.\n\n" +
                 "An update is available for the Pelrivia Runtime.\n" +
                 "Perform update?",
                 "Premature Exit",
                 MessageBoxButtons.YesNo,
                 MessageBoxIcon.Error) == DialogResult.Yes)
        {
          await WineUpdater.UpdateAsync(true, IniFileUtil.GetUpdateUrl(config)).ConfigureAwait(false);
        }
      }

      Log.Logger.Info($"Process {entrypointFilePath} exited with code {exitCode}");
    }
    catch (Exception e)
    {
      ErrorReporting.ReportStartupProblem(e);
    }
    finally
    {
      waitForm?.Dispose();
    }
  }

  /// <summary>
  /// Falls back to 1.0 when the entry assembly or its version is unavailable.
  /// </summary>
  public static Version Version => Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(1, 0);

  /// <summary>
  /// Carries the config, CLI app id and remaining args through Post's single object argument.
  /// </summary>
  private record UiState(IniFile Config, string? CliAppId, string[] Args);

  /// <summary>
  /// Owns the temp download folder; disposing deletes it recursively, logging failures as warnings
  /// instead of throwing.
  /// </summary>
  private class DownloadedFile : IDisposable
  {
    private readonly string _cleanupFolder;

    public DownloadedFile(string? localFilePath, string cleanupFolder)
    {
      _cleanupFolder = cleanupFolder;
      LocalFilePath = localFilePath;
    }

    public string? LocalFilePath { get; }

    public void Dispose()
    {
      DirectoryUtil.DeleteRecursively(_cleanupFolder, (s, e) => { Log.Logger.Warning($"Failed to delete '{s}' (Reason: {e.Message})"); });
    }
  }
}
