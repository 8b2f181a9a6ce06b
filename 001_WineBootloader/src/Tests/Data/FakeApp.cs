// Test data: an application with its installer and uninstaller, compiled by the tests with mcs.
// What it does follows its file name: "setup" installs, "uninstall" uninstalls, and any other
// name is the application itself, which notes its arguments in launched.txt beside it.
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

static class FakeApp
{
    const string Name = "Fake App";
    const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\FakeApp";

    static string Folder => Path.Combine(Environment.GetEnvironmentVariable("PELRIVIA_RUNTIMEDATADIR"), "Program Files", "Fake Company", Name);

    static string Group => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "Fake Company");

    // Wine writes the DOS form of the path into the shortcut.
    static string Dos(string path) => "Z:" + path.Replace('/', '\\');

    static int Main(string[] args)
    {
        var self = Assembly.GetEntryAssembly().Location;
        switch (Path.GetFileNameWithoutExtension(self).ToLowerInvariant())
        {
            case "setup":
                var app = Path.Combine(Folder, "FakeApp.exe");
                var uninstaller = Path.Combine(Folder, "uninstall.exe");
                Directory.CreateDirectory(Folder);
                File.Copy(self, app, true);
                File.Copy(self, uninstaller, true);
                Directory.CreateDirectory(Group);
                File.WriteAllText(Path.Combine(Group, Name + ".lnk"), Dos(app));
                File.WriteAllText(Path.Combine(Group, Name + " Manual.lnk"), Dos(Path.Combine(Folder, "manual.pdf")));
                using (var key = Registry.ClassesRoot.CreateSubKey(".fake"))
                    key.SetValue("", "PelriviaFake.Document");
                using (var key = Registry.ClassesRoot.CreateSubKey(@"PelriviaFake.Document\shell\open\command"))
                    key.SetValue("", "\"" + Dos(app) + "\" \"%1\"");
                using (var key = Registry.LocalMachine.CreateSubKey(UninstallKey))
                {
                    key.SetValue("DisplayName", Name);
                    key.SetValue("UninstallString", "\"" + Dos(uninstaller) + "\" /S");
                }
                return 0;
            case "uninstall":
                Directory.Delete(Folder, true);
                Directory.Delete(Group, true);
                Registry.ClassesRoot.DeleteSubKeyTree(".fake", false);
                Registry.ClassesRoot.DeleteSubKeyTree("PelriviaFake.Document", false);
                Registry.LocalMachine.DeleteSubKeyTree(UninstallKey, false);
                return 0;
            default:
                File.AppendAllText(Path.Combine(Path.GetDirectoryName(self), "launched.txt"), string.Join(" ", args) + "\n");
                return 0;
        }
    }
}
