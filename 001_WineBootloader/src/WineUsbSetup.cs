/*
 * Under Wine on Linux, searches the udev rules folder for a matching USB rule and, when none is
 * found, shows LinuxUsbSetupForm as a modal dialog. Other systems do nothing.
 */
using System.IO;
using System.Linq;
using WineBootloader.Ui;
using WineBootloader.Utils;

namespace WineBootloader;

internal static class WineUsbSetup
{
    public static void Execute()
    {
        // ReSharper disable once SwitchStatementHandlesSomeKnownEnumValuesWithDefault
        switch (OsUtil.DetermineOs())
        {
            case OsType.LinuxWine:

                WineUsbSetupLinux.Execute();

                break;
        }
    }
}

#region Linux

internal static class WineUsbSetupLinux
{
    private const string LinuxUdevRulesPath = "/etc/udev/rules.d";

    public static void Execute()
    {
        // A missing rules folder ends the check silently, without the dialog.
        var rulesPath = WineUtil.FromNativePath(LinuxUdevRulesPath);
        if (!Directory.Exists(rulesPath))
        {
            return;
        }

        // All three conditions, vendor 1500 included, must appear on the same line of some .rules
        // file. A file that cannot be read throws out of Execute.
        var isOk = Directory
                   .EnumerateFiles(rulesPath, "*.rules")
                   .Select(File.ReadAllLines)
                   .SelectMany(rules => rules)
                   .Where(rule => rule.Contains("SUBSYSTEM==\"usb\""))
                   .Where(rule => rule.Contains("ACTION==\"add\""))
                   .Where(rule => rule.Contains("ATTRS{idVendor}==\"1500\"")).Any();

        if (isOk)
        {
            return;
        }

        using var form = new LinuxUsbSetupForm();

        form.ShowDialog();
    }
}

#endregion
