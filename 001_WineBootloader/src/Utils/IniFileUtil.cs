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
    /// <summary>
    /// The stored key is "dialogPoxY"; changing the spelling would stop existing files from
    /// returning the saved position.
    /// </summary>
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
        // The file name follows the executable name with an ini extension, so renaming the
        // executable changes which settings file is used.
        return Path.GetFileName(Path.ChangeExtension(Environment.GetCommandLineArgs()[0], "ini"));
      }
    }

    private static string IniFilePath
    {
      get
      {
        return Path.Combine(SpecialFolders.GetAppDataPath(), IniFileUtil.IniFileName);
      }
    }

    private static string LegacyIniFilePath
    {
      get
      {
        return Path.Combine(SpecialFolders.GetUserCompanyDataPath(false), IniFileUtil.IniFileName);
      }
    }

    public static WineBootloader.Utils.Ini.IniFile Read()
    {
      string iniFilePath = IniFileUtil.IniFilePath;
      string legacyIniFilePath = IniFileUtil.LegacyIniFilePath;
      // A file in the legacy location is moved to the new one only when no new file exists yet.
      if (!System.IO.File.Exists(iniFilePath) && System.IO.File.Exists(legacyIniFilePath))
        System.IO.File.Move(legacyIniFilePath, iniFilePath);
      if (!System.IO.File.Exists(iniFilePath))
        iniFilePath = Path.Combine(SpecialFolders.Exe, IniFileUtil.IniFileName);
      return WineBootloader.Utils.Ini.IniFile.CreateFrom(iniFilePath);
    }

    public static void Write(this WineBootloader.Utils.Ini.IniFile options)
    {
      options.Save(IniFileUtil.IniFilePath);
    }

    public static string GetUpdateUrl(this WineBootloader.Utils.Ini.IniFile options)
    {
      return options.TryGetSetting("general", "updateUrl", out string target) ? target : null;
    }

    public static bool GetDialogSettings(
      this WineBootloader.Utils.Ini.IniFile options,
      out Size size,
      out Point location)
    {
      int width;
      int height;
      int x;
      int y;
      // All four values must be present; if any is missing, empty size and location are returned
      // with false.
      if (!options.TryGetSetting("general", "dialogWidth", out width) || !options.TryGetSetting("general", "dialogHeight", out height) || !options.TryGetSetting("general", "dialogPosX", out x) || !options.TryGetSetting("general", "dialogPoxY", out y))
      {
        size = new Size();
        location = new Point();
        return false;
      }
      size = new Size(width, height);
      location = new Point(x, y);
      return true;
    }

    public static void SetDialogSettings(
      this WineBootloader.Utils.Ini.IniFile options,
      Size size,
      Point location)
    {
      options.SetSetting("general", "dialogWidth", size.Width);
      options.SetSetting("general", "dialogHeight", size.Height);
      options.SetSetting("general", "dialogPosX", location.X);
      options.SetSetting("general", "dialogPoxY", location.Y);
    }

    private static void GetAppOption(
      this WineBootloader.Utils.Ini.IniFile options,
      string appId,
      string optionName,
      out string optionValue,
      bool required,
      ref bool configValid)
    {
      // A null appId fails validity only for required options.
      if (appId == null)
      {
        optionValue = null;
        configValid &= !required;
      }
      else
      {
        if (options.TryGetSetting("app." + appId, optionName, out optionValue) || !required)
          return;
        // Only the first missing required option per validation is reported, since configValid is
        // already false afterwards.
        if (configValid)
          ErrorReporting.ReportDeveloperProblem("Config option " + optionName + " missing");
        configValid = false;
      }
    }

    public static void GetAppDescription(
      this WineBootloader.Utils.Ini.IniFile options,
      string appId,
      out string optionValue,
      ref bool configValid)
    {
      options.GetAppOption(appId, "description", out optionValue, true, ref configValid);
    }

    public static void GetAppInstaller(
      this WineBootloader.Utils.Ini.IniFile options,
      string appId,
      out string optionValue,
      ref bool configValid)
    {
      options.GetAppOption(appId, "installer", out optionValue, false, ref configValid);
    }

    public static void GetAppUrl(
      this WineBootloader.Utils.Ini.IniFile options,
      string appId,
      out string optionValue,
      ref bool configValid)
    {
      options.GetAppOption(appId, "url", out optionValue, false, ref configValid);
    }

    public static IEnumerable<(string wellKnownAppId, string description, string url, string installer)> EnumerateApps(
      this WineBootloader.Utils.Ini.IniFile options)
    {
      // Sections named "app.<id>" define apps; apps whose required description is missing are
      // skipped.
      foreach (string appId in options.GetSectionNames().Where<string>(s => s.StartsWith("app.")).Select<string, string>(s => s.Substring("app.".Length)))
      {
        (string, string, string, string) appInfo;
        if (options.GetApp(appId, out appInfo))
          yield return appInfo;
      }
    }

    public static bool GetApp(
      this WineBootloader.Utils.Ini.IniFile options,
      string appId,
      out (string wellKnownAppId, string description, string url, string installer) appInfo)
    {
      // Description is required; installer and url are optional and may come back null.
      bool configValid = true;
      string description;
      options.GetAppDescription(appId, out description, ref configValid);
      string installer;
      options.GetAppInstaller(appId, out installer, ref configValid);
      string url;
      options.GetAppUrl(appId, out url, ref configValid);
      appInfo = (appId, description, url, installer);
      return configValid;
    }

    public static void AddApp(
      this WineBootloader.Utils.Ini.IniFile options,
      string appId,
      string description,
      string url,
      string installer)
    {
      options.SetSetting("app." + appId, "description", description);
      options.SetSetting("app." + appId, "installer", installer);
      options.SetSetting("app." + appId, "url", url);
    }

    public static void RemoveApp(this WineBootloader.Utils.Ini.IniFile options, string appId)
    {
      options.RemoveSection("app." + appId);
    }
  }
}
