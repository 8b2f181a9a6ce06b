// Placeholders for classes that belong to open issues; each is replaced there.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using WineBootloader.Utils.Ini;

namespace WineBootloader.Utils
{
    internal static class InstallerUtil
    {
        public static Task<bool> InstallAsync(string installerPath, string description, CancellationToken cancel = default) => throw new NotImplementedException();

        public static Task<bool> UninstallAsync(string description, CancellationToken cancel = default) => throw new NotImplementedException();
    }
}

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
    public class EulaForm : Form
    {
        public static string EulaRawText => throw new NotImplementedException();

        public EulaForm(string appName) => throw new NotImplementedException();
    }

    public class DownloadProgressForm : Form
    {
        public DownloadProgressForm(string description) => throw new NotImplementedException();

        public void UpdateProgress(int percent, double megabytes) => throw new NotImplementedException();
    }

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
