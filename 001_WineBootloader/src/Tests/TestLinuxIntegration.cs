namespace WineBootloader.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using NUnit.Framework;
    using WineBootloader.Utils;
    using WineBootloader.Utils.Ini;

    /// <summary>
    /// Linux desktop integration and runtime updates, through the command line and the stand-ins.
    /// </summary>
    class TestLinuxIntegration : FakeAppTests
    {
        internal static readonly string Root = Path.GetFullPath(Path.Combine(TestContext.CurrentContext.TestDirectory, "..", "..", "..", "..", "..", ".."));

        private static readonly string Home = Environment.GetEnvironmentVariable("HOME")!;

        private static string MimeAppsList => File.ReadAllText(Path.Combine(Home, ".config", "mimeapps.list"));

        private static void Install()
        {
            using var setup = Process.Start(new ProcessStartInfo(Setup.Value) { UseShellExecute = false })!;
            setup.WaitForExit();
        }

        [Test]
        public void TestAssociationsUpdateAndCleanup()
        {
            // The runtime lies in a folder whose name holds a space: a link to the repository.
            var spaced = Path.Combine(Home, "My Apps");
            if (!Directory.Exists(spaced))
                Process.Start("ln", $"-s \"{Root}\" \"{spaced}\"")!.WaitForExit();
            Environment.SetEnvironmentVariable("PELRIVIA_RUNTIMEBUNDLEDIR", Path.Combine(spaced, "stubs", "runtime", "pelrivia-runtime"));
            Install();
            // A line of another of the app's types, whose name starts alike, stays; the new line
            // goes into the added associations, not into the last section.
            Directory.CreateDirectory(Path.Combine(Home, ".config"));
            File.WriteAllText(Path.Combine(Home, ".config", "mimeapps.list"), "[Added Associations]\napplication/vnd.pelrivia.fake.fakeproj=com.pelrivia.fake.desktop;\n[Removed Associations]\n");
            var config = Config(Setup.Value);
            // The launcher's bootloader reads the settings file.
            config.Save(Path.Combine(SpecialFolders.GetAppDataPath(), "WineBootloader.ini"));

            var (exitCode, output) = TestWineBootloaderCli.Run(config, "--runtime-associations-update");
            Assert.That(exitCode, Is.EqualTo(0));
            var files = new[]
            {
                ".local/bin/pelrivia-fake", ".local/share/applications/com.pelrivia.fake.desktop",
                ".local/share/icons/hicolor/16x16/apps/com.pelrivia.fake.png", ".local/share/icons/hicolor/32x32/apps/com.pelrivia.fake.png",
                ".local/share/icons/hicolor/48x48/apps/com.pelrivia.fake.png", ".local/share/mime/packages/application-vnd.pelrivia.fake.xml",
            }.Select(f => Path.Combine(Home, f)).ToArray();
            foreach (var file in files)
                Assert.That(output, Does.Contain("Added " + file));
            Assert.That(MimeAppsList, Does.StartWith("[Added Associations]\napplication/vnd.pelrivia.fake.fake=com.pelrivia.fake.desktop;\napplication/vnd.pelrivia.fake.fakeproj="));
            using (var icon = new System.Drawing.Bitmap(files[3]))
                Assert.That((icon.Width, icon.GetPixel(0, 0).A, icon.GetPixel(16, 16).G), Is.EqualTo((32, 0, 200)));

            // The launcher script starts the runtime, which launches the app on the file.
            using (var script = Process.Start(new ProcessStartInfo(files[0], "/tmp/a.fake") { UseShellExecute = false })!)
                script.WaitForExit();
            ShortcutUtil.FindAppShortcut(Description, out var app);
            Assert.That(File.ReadAllText(Path.Combine(Path.GetDirectoryName(app)!, "launched.txt")), Is.EqualTo("/tmp/a.fake\n"));

            (exitCode, output) = TestWineBootloaderCli.Run(config, "--runtime-associations-cleanup");
            Assert.That(exitCode, Is.EqualTo(0));
            Assert.That(files.Where(File.Exists), Is.Empty);
            Assert.That(MimeAppsList, Does.Not.Contain("pelrivia"));
        }

        /// <summary>
        /// Uninstalling "ab" leaves the lines of "abc", whose id starts with the same letters.
        /// </summary>
        [Test]
        public void TestUninstallKeepsOtherApps()
        {
            Directory.CreateDirectory(Path.Combine(Home, ".config"));
            File.WriteAllText(Path.Combine(Home, ".config", "mimeapps.list"), "[Added Associations]\napplication/vnd.pelrivia.ab.x=com.pelrivia.ab.desktop;\napplication/vnd.pelrivia.abc.y=com.pelrivia.abc.desktop;\n");
            var config = Config(Setup.Value, id: "ab");

            TestWineBootloaderCli.Run(config, "--runtime-app-uninstall", "ab");
            Assert.That(MimeAppsList, Is.EqualTo("[Added Associations]\napplication/vnd.pelrivia.abc.y=com.pelrivia.abc.desktop;\n"));
        }

        [Test]
        public void TestUninstallAll()
        {
            var runtimeDir = WineUtil.GetRuntimeDir()!;
            Install();
            var config = Config(Setup.Value);
            var settings = Path.Combine(SpecialFolders.GetAppDataPath(), "WineBootloader.ini");
            config.Save(settings);
            TestWineBootloaderCli.Run(config, "--runtime-associations-update");

            var (exitCode, output) = TestWineBootloaderCli.Run(config, "--runtime-uninstall-all");
            Assert.That(exitCode, Is.EqualTo(0));
            Assert.That(output, Does.Contain("Removed " + Home + "/.local/bin/pelrivia-fake").And.Contain("Removed " + runtimeDir));
            Assert.That(Directory.Exists(runtimeDir), Is.False);
            Assert.That(File.Exists(settings), Is.False);
            Assert.That(File.Exists(Path.Combine(Root, "stubs", "runtime", "pelrivia-runtime")), Is.True);
        }

        /// <summary>
        /// An update that the zsync file describes, and a copy of the launcher to update.
        /// </summary>
        private static (IniFile config, string bundle, string update) PrepareUpdate()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var bundle = Path.Combine(folder, "Runtime.AppImage");
            File.Copy(Path.Combine(Root, "stubs", "runtime", "pelrivia-runtime"), bundle);
            var update = Path.Combine(folder, "Runtime-2.AppImage");
            File.WriteAllText(update, File.ReadAllText(bundle) + "# 2\n");
            var sha1 = BitConverter.ToString(System.Security.Cryptography.SHA1.Create().ComputeHash(File.ReadAllBytes(update))).Replace("-", "").ToLowerInvariant();
            File.WriteAllText(Path.Combine(folder, "Runtime.zsync"), $"zsync: 0.6.2\nFilename: Runtime-2.AppImage\nURL: Runtime-2.AppImage\nSHA-1: {sha1}\n\nblocks");
            Environment.SetEnvironmentVariable("PELRIVIA_RUNTIMEBUNDLEDIR", bundle);

            var config = new IniFile();
            config.SetSetting("general", "updateUrl", $"file://{folder}/Runtime.zsync");
            return (config, bundle, update);
        }

        [Test]
        public void TestUpdateCheck()
        {
            var (config, bundle, update) = PrepareUpdate();
            var (exitCode, output) = TestWineBootloaderCli.Run(config, "--runtime-update-check");
            Assert.That((exitCode, output.Trim()), Is.EqualTo((1, "An update of the runtime is available")));

            File.Copy(update, bundle, true);
            (exitCode, output) = TestWineBootloaderCli.Run(config, "--runtime-update-check");
            Assert.That((exitCode, output.Trim()), Is.EqualTo((0, "No runtime update available")));
            Assert.That(WineUpdater.GetNextUpdateCheckDate(), Is.GreaterThan(DateTime.Now.AddHours(23)));

            config.SetSetting("general", "updateUrl", "file:///nonexistent/Runtime.zsync");
            (exitCode, output) = TestWineBootloaderCli.Run(config, "--runtime-update-check");
            Assert.That(exitCode, Is.EqualTo(-1));
            Assert.That(output, Does.Contain("ERROR: Failed to check for update"));
        }

        [Test]
        public void TestUpdateApply()
        {
            var (config, bundle, update) = PrepareUpdate();
            var (exitCode, _) = TestWineBootloaderCli.Run(config, "--runtime-update-apply");
            Assert.That(exitCode, Is.EqualTo(0));
            Assert.That(File.ReadAllText(bundle), Is.EqualTo(File.ReadAllText(update)));

            File.Delete(update);
            string output;
            (exitCode, output) = TestWineBootloaderCli.Run(PrepareUpdate().config, "--runtime-update-apply");
            Assert.That(exitCode, Is.EqualTo(0));
            config.SetSetting("general", "updateUrl", "file:///nonexistent/Runtime.zsync");
            (exitCode, output) = TestWineBootloaderCli.Run(config, "--runtime-update-apply");
            Assert.That(exitCode, Is.EqualTo(-1));
            Assert.That(output, Does.Contain("ERROR: Failed to update"));
        }
    }
}
