namespace WineBootloader.Tests
{
    using System;
    using System.IO;
    using System.Threading.Tasks;
    using NUnit.Framework;
    using WineBootloader.Utils;
    using WineBootloader.Utils.Ini;

    /// <summary>
    /// The command-line jobs, run through WineBootloaderCli as the program runs them.
    /// </summary>
    class TestWineBootloaderCli
    {
        internal static (int exitCode, string output) Run(IniFile config, params string[] args)
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                var (stop, exitCode, _, _) = new WineBootloaderCli(config).HandleCliAsync(args).GetAwaiter().GetResult();
                Assert.That(stop, Is.True);
                return (exitCode, output.ToString());
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        [Test]
        public void TestHelp()
        {
            var (exitCode, output) = Run(new IniFile(), "--runtime-help");
            Assert.That(exitCode, Is.EqualTo(0));
            Assert.That(output, Does.Contain("--runtime-app-add <app-id>").And.Contain("--runtime-associations-update").And.Contain("--runtime-update-check"));
        }

        [Test]
        public void TestAddListRemove()
        {
            var config = new IniFile();
            var (exitCode, output) = Run(config, "--runtime-app-add", "myapp", "--description", "My App", "--url", "http://127.0.0.1:1/x.msi");
            Assert.That(exitCode, Is.EqualTo(0));
            Assert.That(output, Does.Contain("Added 'myapp'"));
            // The settings survive into the next run.
            Assert.That(IniFileUtil.GetApp(IniFileUtil.Read(), "myapp", out var app), Is.True);
            Assert.That((app.description, app.url), Is.EqualTo(("My App", "http://127.0.0.1:1/x.msi")));

            (exitCode, output) = Run(config, "--runtime-app-list");
            Assert.That(exitCode, Is.EqualTo(0));
            Assert.That(output, Is.EqualTo("App ID: myapp\n    * Description: My App\n    * Url: http://127.0.0.1:1/x.msi\n\n".Replace("\n", Environment.NewLine)));

            (exitCode, output) = Run(config, "--runtime-app-remove", "myapp");
            Assert.That(exitCode, Is.EqualTo(0));
            Assert.That(output, Does.Contain("Removed 'myapp'").And.Not.Contain("App ID"));
            Assert.That(IniFileUtil.GetApp(IniFileUtil.Read(), "myapp", out _), Is.False);
        }

        [Test]
        public void TestAddWithoutSource()
        {
            var config = new IniFile();
            var (exitCode, output) = Run(config, "--runtime-app-add", "x", "--description", "X");
            Assert.That(exitCode, Is.EqualTo(-1));
            Assert.That(output, Does.Contain("ERROR: Either '--url' or '--installer' shall be specified"));
            Assert.That(config.GetSectionNames(), Is.Empty);
        }

        /// <summary>
        /// The command is split at its first space, and runs in the folder its path names.
        /// </summary>
        [Test]
        public void TestExec()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "run.sh"), "#!/bin/sh\necho \"$1\" > out\n");
            System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(folder, "run.sh")).WaitForExit();

            // A path among the arguments; "out" lands in the program's folder.
            var (exitCode, output) = Run(new IniFile(), "--runtime-exec", folder + "/run.sh /tmp/x.txt");
            Assert.That(exitCode, Is.EqualTo(0));
            Assert.That(output, Does.Contain("Executing '" + folder + "/run.sh /tmp/x.txt'"));
            Assert.That(File.ReadAllText(Path.Combine(folder, "out")), Is.EqualTo("/tmp/x.txt\n"));
        }

        [Test]
        public void TestSaveSupportInfo()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var sessionLogDir = Path.Combine(folder, "logs", "session");
            Directory.CreateDirectory(sessionLogDir);
            File.WriteAllText(Path.Combine(sessionLogDir, "bootloader.log"), "log line");
            var zipPath = Path.Combine(folder, "info.zip");
            Environment.SetEnvironmentVariable("PELRIVIA_RUNTIMESESSIONLOGDIR", sessionLogDir);
            try
            {
                var config = new IniFile();
                Run(config, "--runtime-app-add", "myapp", "--description", "My App", "--url", "http://127.0.0.1:1/x.msi");
                var (exitCode, output) = Run(config, "--runtime-save-support-info", zipPath);
                Assert.That(exitCode, Is.EqualTo(0));
                Assert.That(output, Does.Contain("Support info saved to " + zipPath));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PELRIVIA_RUNTIMESESSIONLOGDIR", null);
            }

            using var zip = System.IO.Compression.ZipFile.OpenRead(zipPath);
            string Read(string name) => new StreamReader(zip.GetEntry(name)!.Open()).ReadToEnd();
            Assert.That(Read("runtime-info.txt"), Does.Contain("kernel_ver        : " + Environment.OSVersion.Version.ToString(3)));
            Assert.That(Read("settings/nunit3-console.ini"), Does.Contain("description=My App"));
            Assert.That(Read("logs/session/bootloader.log"), Does.StartWith("log line"));
        }

        [Test]
        public void TestSaveSupportInfoRefusesExistingFile()
        {
            var zipPath = Path.GetTempFileName();
            var (exitCode, output) = Run(new IniFile(), "--runtime-save-support-info", zipPath);
            Assert.That(exitCode, Is.EqualTo(1));
            Assert.That(output, Does.Contain("WARNING: File " + zipPath + " already exists"));
            Assert.That(new FileInfo(zipPath).Length, Is.EqualTo(0));
        }
    }
}
