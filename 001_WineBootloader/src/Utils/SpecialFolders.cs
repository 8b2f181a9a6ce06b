using System;
using System.IO;
using System.Reflection;

namespace WineBootloader.Utils;

internal static class SpecialFolders
{
    private static readonly Assembly Assembly = typeof(SpecialFolders).Assembly;

    /// <summary>
    /// The folder of the running executable, where the bundled settings file lies.
    /// </summary>
    public static string Exe => Path.GetDirectoryName(Assembly.Location)!;

    /// <summary>
    /// The company folder under the user's application data: the legacy place of the settings.
    /// </summary>
    public static string GetUserCompanyDataPath(bool create)
    {
        var company = Assembly.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company ?? "";
        var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), company);
        if (create)
            Directory.CreateDirectory(path);
        return path;
    }

    /// <summary>
    /// The bootloader's settings folder, the product folder inside the company folder, created
    /// when missing.
    /// </summary>
    public static string GetAppDataPath()
    {
        var product = Assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? "";
        var path = Path.Combine(GetUserCompanyDataPath(false), product);
        Directory.CreateDirectory(path);
        return path;
    }
}
