/*
 * Finds, loads and saves the program's ini settings and maps typed values onto them. Dialog size,
 * position and the update URL live in the default section; each app lives in its own section named
 * "app." plus its id. Read moves a legacy file from the company data folder to the app data
 * folder, and otherwise falls back to the ini beside the executable, while Write always saves to
 * the app data folder. The app getters share a ref configValid flag, so a chain of lookups reports
 * only its first missing required option.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using WineBootloader.Utils.Ini;

namespace WineBootloader.Utils
{
  internal static class IniFileUtil
  {
    private const string Ext = "ini";
    private const string GlobalDialogWidthSettingName = "dialogWidth";
    private const string GlobalDialogHeightSettingName = "dialogHeight";
    private const string GlobalDialogPosXSettingName = "dialogPosX";
    private const string GlobalDialogPosYSettingName = "dialogPoxY";
    private const string GlobalUpdateUrlSettingName = "updateUrl";
    private const string AppSectionPrefix = "app.";
    private const string AppDescriptionSettingName = "description";
    private const string AppInstallerSettingName = "installer";
    private const string AppUrlSettingName = "url";

    private static string IniFileName
    {
      get
      {
        // Derived from the launched executable's path, e.g. "C:\\tools\\run.exe" becomes
        // "run.ini".
        return Path.GetFileName(Path.ChangeExtension(Environment.GetCommandLineArgs()[0], Ext));
      }
    }

    private static string IniFilePath
    {
      get
      {
        return Path.Combine(SpecialFolders.GetAppDataPath(), IniFileName);
      }
    }

    private static string LegacyIniFilePath
    {
      get
      {
        return Path.Combine(SpecialFolders.GetUserCompanyDataPath(false), IniFileName);
      }
    }

    public static IniFile Read()
    {
      string iniFilePath = IniFilePath;
      string legacyIniFilePath = LegacyIniFilePath;
      // Migrates only when the new file is missing and the legacy one exists; a failing move
      // throws.
      if (!File.Exists(iniFilePath) && File.Exists(legacyIniFilePath))
        File.Move(legacyIniFilePath, iniFilePath);
      // Reading falls back to the copy beside the executable, but Write saves to IniFilePath, so
      // saved changes win on the next Read.
      if (!File.Exists(iniFilePath))
        iniFilePath = Path.Combine(SpecialFolders.Exe, IniFileName);
      return IniFile.CreateFrom(iniFilePath);
    }

    public static void Write(this IniFile options)
    {
      options.Save(IniFilePath);
    }

    public static string GetUpdateUrl(this IniFile options)
    {
      // Null when the setting is absent.
      return options.TryGetSetting(IniFile.DefaultSection, GlobalUpdateUrlSettingName, out string updateUrl) ? updateUrl : null;
    }

    public static bool GetDialogSettings(
      this IniFile options,
      out Size size,
      out Point location)
    {
      // All four values are required; the first missing one short-circuits the check.
      if (!options.TryGetSetting(IniFile.DefaultSection, GlobalDialogWidthSettingName, out int width) || !options.TryGetSetting(IniFile.DefaultSection, GlobalDialogHeightSettingName, out int height) || !options.TryGetSetting(IniFile.DefaultSection, GlobalDialogPosXSettingName, out int x) || !options.TryGetSetting(IniFile.DefaultSection, GlobalDialogPosYSettingName, out int y))
      {
        // With a false return, the callers get an empty size and location at the origin.
        size = new Size();
        location = new Point();
        return false;
      }
      size = new Size(width, height);
      location = new Point(x, y);
      return true;
    }

    public static void SetDialogSettings(
      this IniFile options,
      Size size,
      Point location)
    {
      options.SetSetting(IniFile.DefaultSection, GlobalDialogWidthSettingName, size.Width);
      options.SetSetting(IniFile.DefaultSection, GlobalDialogHeightSettingName, size.Height);
      options.SetSetting(IniFile.DefaultSection, GlobalDialogPosXSettingName, location.X);
      options.SetSetting(IniFile.DefaultSection, GlobalDialogPosYSettingName, location.Y);
    }

    /// <summary>
    /// With a null appId the value is null, and the flag turns false only if the option is
    /// required. Otherwise the value is read from the app's section; a missing optional value still
    /// counts as valid.
    /// </summary>
    private static void GetAppOption(
      this IniFile options,
      string appId,
      string optionName,
      out string optionValue,
      bool required,
      ref bool configValid)
    {
      if (appId == null)
      {
        optionValue = null;
        configValid &= !required;
      }
      else
      {
        if (options.TryGetSetting(AppSectionPrefix + appId, optionName, out optionValue) || !required)
          return;
        // The problem is reported only while the flag is still true, so later missing options in
        // the same chain stay silent.
        if (configValid)
          ErrorReporting.ReportDeveloperProblem("Config option " + optionName + " missing");
        configValid = false;
      }
    }

    public static void GetAppDescription(
      this IniFile options,
      string appId,
      out string optionValue,
      ref bool configValid)
    {
      // The description is the only required option; installer and url are optional.
      options.GetAppOption(appId, AppDescriptionSettingName, out optionValue, true, ref configValid);
    }

    public static void GetAppInstaller(
      this IniFile options,
      string appId,
      out string optionValue,
      ref bool configValid)
    {
      options.GetAppOption(appId, AppInstallerSettingName, out optionValue, false, ref configValid);
    }

    public static void GetAppUrl(
      this IniFile options,
      string appId,
      out string optionValue,
      ref bool configValid)
    {
      options.GetAppOption(appId, AppUrlSettingName, out optionValue, false, ref configValid);
    }

    public static IEnumerable<(string wellKnownAppId, string description, string url, string installer)> EnumerateApps(
      this IniFile options)
    {
      // Section "app.foo" yields the app id "foo".
      foreach (string appId in options.GetSectionNames().Where(s => s.StartsWith(AppSectionPrefix)).Select(s => s.Substring(AppSectionPrefix.Length)))
      {
        // Apps with an invalid config are skipped, but each one still reports its own problem,
        // because GetApp starts with a fresh flag.
        if (options.GetApp(appId, out var appInfo))
          yield return appInfo;
      }
    }

    public static bool GetApp(
      this IniFile options,
      string appId,
      out (string wellKnownAppId, string description, string url, string installer) appInfo)
    {
      // Fresh per app, so one app's error does not hide another's report.
      bool configValid = true;
      options.GetAppDescription(appId, out string description, ref configValid);
      options.GetAppInstaller(appId, out string installer, ref configValid);
      options.GetAppUrl(appId, out string url, ref configValid);
      // The tuple is filled even when the config is invalid.
      appInfo = (appId, description, url, installer);
      return configValid;
    }

    public static void AddApp(
      this IniFile options,
      string appId,
      string description,
      string url,
      string installer)
    {
      options.SetSetting(AppSectionPrefix + appId, AppDescriptionSettingName, description);
      options.SetSetting(AppSectionPrefix + appId, AppInstallerSettingName, installer);
      options.SetSetting(AppSectionPrefix + appId, AppUrlSettingName, url);
    }

    public static void RemoveApp(this IniFile options, string appId)
    {
      // Removes the entire section, including any keys besides the three written by AddApp.
      options.RemoveSection(AppSectionPrefix + appId);
    }
  }
}
