namespace WineBootloader.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using NUnit.Framework;
    using WineBootloader.Ui;
    using WineBootloader.Utils;
    using WineBootloader.Utils.Ini;

    /// <summary>
    /// Tests that install the test application (Data/FakeApp.cs) and remove it afterwards.
    /// </summary>
    abstract class FakeAppTests
    {
        internal const string Description = "Fake App";

        /// <summary>
        /// The test application's installer, compiled once with the test icon.
        /// </summary>
        internal static readonly Lazy<string> Setup = new(() =>
        {
            var data = Path.Combine(TestContext.CurrentContext.TestDirectory, "..", "..", "..", "Data");
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var setup = Path.Combine(folder, "setup.exe");
            using var mcs = Process.Start("mcs", $"-out:\"{setup}\" -win32icon:\"{data}/FakeApp.ico\" \"{data}/FakeApp.cs\"")!;
            mcs.WaitForExit();
            Assert.That(mcs.ExitCode, Is.EqualTo(0));
            return setup;
        });

        [SetUp]
        public void SetUp()
        {
            var runtimeDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("PELRIVIA_RUNTIMEDIR", runtimeDir);
            Environment.SetEnvironmentVariable("PELRIVIA_RUNTIMEDATADIR", Path.Combine(runtimeDir, "data"));
        }

        [TearDown]
        public void TearDown()
        {
            InstallerUtil.UninstallAsync(Description).GetAwaiter().GetResult();
            WineFileAssociations.CleanupAsync(new IniFile()).GetAwaiter().GetResult();
        }

        internal static IniFile Config(string installer = null, string url = null, string id = "fake")
        {
            var config = new IniFile();
            IniFileUtil.AddApp(config, id, Description, url, installer);
            return config;
        }

        /// <summary>
        /// Serves one file over HTTP on 127.0.0.1 until disposed, to user "user" with password
        /// "p@ss", written escaped in the URL.
        /// </summary>
        internal static IDisposable ServeFile(string path, out string url)
        {
            var port = new Random().Next(20000, 40000);
            var listener = new HttpListener { AuthenticationSchemes = AuthenticationSchemes.Basic };
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            url = $"http://user:p%40ss@127.0.0.1:{port}/{Path.GetFileName(path)}";
            new Thread(() =>
            {
                try
                {
                    while (listener.IsListening)
                    {
                        var context = listener.GetContext();
                        context.Response.StatusCode = ((HttpListenerBasicIdentity)context.User.Identity).Password == "p@ss" ? 200 : 403;
                        var bytes = File.ReadAllBytes(path);
                        context.Response.ContentLength64 = bytes.Length;
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception) { /* stopped */ }
            }) { IsBackground = true }.Start();
            return listener;
        }
    }

    /// <summary>
    /// Installing and uninstalling the test application (Data/FakeApp.cs) through the command
    /// line, as a user does.
    /// </summary>
    class TestInstall : FakeAppTests
    {
        [Test]
        public void TestInstallRefusesWithoutEula()
        {
            var (exitCode, output) = TestWineBootloaderCli.Run(Config(Setup.Value), "--runtime-app-install", "fake");
            Assert.That(exitCode, Is.EqualTo(1));
            Assert.That(output, Does.StartWith(EulaForm.EulaRawText).And.Contain("Please accept EULA by specifying --accept-eula"));
            Assert.That(ShortcutUtil.FindAppShortcut(Description, out _), Is.False);
        }

        [Test]
        public void TestInstallAndUninstall()
        {
            var config = Config(Setup.Value);
            var (exitCode, output) = TestWineBootloaderCli.Run(config, "--runtime-app-install", "fake", "--accept-eula");
            Assert.That(exitCode, Is.EqualTo(0));
            Assert.That(output, Does.Contain("Installation completed successfully"));
            Assert.That(ShortcutUtil.FindAppShortcut(Description, out var target), Is.True);
            Assert.That(File.Exists(target), Is.True);
            Assert.That(WineFileAssociations.AreAssociationsCreated("fake", Description), Is.True);

            (exitCode, output) = TestWineBootloaderCli.Run(config, "--runtime-app-uninstall", "fake");
            Assert.That(exitCode, Is.EqualTo(0));
            Assert.That(output, Does.Contain("Uninstallation completed successfully"));
            Assert.That(File.Exists(target), Is.False);
            Assert.That(WineFileAssociations.AreAssociationsCreated("fake", Description), Is.False);

            (exitCode, output) = TestWineBootloaderCli.Run(config, "--runtime-app-uninstall", "fake");
            Assert.That(exitCode, Is.EqualTo(-1));
            Assert.That(output, Does.Contain("Uninstallation failed"));
        }

        [Test]
        public void TestInstallerFailure()
        {
            var (exitCode, output) = TestWineBootloaderCli.Run(Config("/bin/false"), "--runtime-app-install", "fake", "--accept-eula");
            Assert.That(exitCode, Is.EqualTo(-1));
            Assert.That(output, Does.Contain("Installation failed"));
        }

        /// <summary>
        /// The download goes to a folder of its own, removed afterwards; an "installer" folder
        /// already in the temp folder is left alone.
        /// </summary>
        [Test]
        public void TestInstallDownloadLatest()
        {
            var other = Path.Combine(Path.GetTempPath(), "installer", "setup.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(other));
            File.WriteAllText(other, "other");
            using var server = ServeFile(Setup.Value, out var url);
            var folders = Directory.GetDirectories(Path.GetTempPath());
            var (exitCode, output) = TestWineBootloaderCli.Run(Config(url: url), "--runtime-app-install", "fake", "--accept-eula", "--download-latest");
            Assert.That(exitCode, Is.EqualTo(0));
            Assert.That(output, Does.Contain("100 %").And.Contain("Download completed").And.Contain("Installation completed successfully"));
            Assert.That(File.ReadAllText(other), Is.EqualTo("other"));
            Assert.That(Directory.GetDirectories(Path.GetTempPath()).Except(new[] { WineUtil.GetRuntimeDir() }), Is.EquivalentTo(folders));
            Assert.That(ShortcutUtil.FindAppShortcut(Description, out _), Is.True);
            Directory.Delete(Path.GetDirectoryName(other), true);
        }

        [Test]
        public void TestTestSuite()
        {
            using var server = ServeFile(Setup.Value, out var url);
            var (exitCode, output) = TestWineBootloaderCli.Run(Config(url: url, id: "bta"), "--runtime-test-suite");
            Assert.That(exitCode, Is.EqualTo(0));
            Assert.That(output, Does.Not.Contain("ERROR").And.Not.Contain("Failed").And.Contain("Shortcut found").And.Contain("Associations found"));
            Assert.That(output.Split(new[] { "Success" }, StringSplitOptions.None), Has.Length.EqualTo(5));
        }
    }
}
