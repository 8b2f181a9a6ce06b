// Placeholders for classes that belong to open issues; each is replaced there.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using WineBootloader.Utils.Ini;

namespace WineBootloader
{
    internal static class WineFileAssociationsOsx
    {
        public static Task UpdateAsync(IEnumerable<FileAssociationApp> apps, bool userOutput, bool userApplicationsDir, CancellationToken cancel) => throw new NotImplementedException();

        public static Task RemoveAsync(string appDescription, bool userOutput, CancellationToken cancel) => throw new NotImplementedException();

        public static Task CleanupAsync(IniFile config, CancellationToken cancel, bool userOutput) => throw new NotImplementedException();

        public static bool AreAssociationsCreated(string appId, string appDescription) => throw new NotImplementedException();
    }
}

namespace WineBootloader.Ui
{
    public class AddEditAppForm : Form
    {
        public AddEditAppForm(string[] existingAppIds) => throw new NotImplementedException();

        public AddEditAppForm(string appId, string description, string url, string installer, string[] existingAppIds) => throw new NotImplementedException();

        public (string appId, string description, string url, string installer) AppInfo => throw new NotImplementedException();
    }

    public class AboutForm : Form
    {
        public AboutForm() => throw new NotImplementedException();
    }

    public class LinuxUsbSetupForm : Form
    {
        public LinuxUsbSetupForm() => throw new NotImplementedException();
    }
}
