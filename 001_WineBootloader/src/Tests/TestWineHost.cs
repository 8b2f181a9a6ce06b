namespace WineBootloader.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using Microsoft.Win32;
    using NUnit.Framework;
    using WineBootloader.Utils;

    /// <summary>
    /// The code under the host it was written for: Wine's exports, winexec and WineNativeExec.
    /// </summary>
    class TestWineHost
    {
        [Test]
        public void TestWineExports()
        {
            Assert.That(OsUtil.GetWineVersion(out var version), Is.True);
            Assert.That(version, Is.Not.Empty);
            Assert.That(OsUtil.DetermineOs(), Is.EqualTo(OsType.LinuxWine));

            Assert.That(WineUtil.ToNativePath(@"Z:\tmp\Some Dir\a.exe"), Is.EqualTo("/tmp/Some Dir/a.exe"));
            Assert.That(WineUtil.ToNativePath(@"C:\Program Files\a.exe"), Is.EqualTo(WineUtil.GetWinePrefixPathNative() + "/dosdevices/c:/Program Files/a.exe"));
            Assert.That(WineUtil.FromNativePath("/tmp/é.txt"), Is.EqualTo("/tmp/é.txt"));
            Assert.That(WineUtil.FromNativePath("~/x"), Is.EqualTo(Environment.GetEnvironmentVariable("HOME") + "/x"));

            var shortcut = Path.GetTempFileName();
            File.WriteAllText(shortcut, @"Z:\tmp\a.exe");
            Assert.That(MsiShortcutUtil.ParseShortcut(shortcut), Is.Empty);
        }

        /// <summary>
        /// A failing command in the batch keeps the results of the others.
        /// </summary>
        [Test]
        public void TestBatchExecAndRuntimeInfo()
        {
            var results = WineUtil.NativeBatchExecAsync(new[] { "echo a", "echo b >&2; false", "echo \"c d\"" }, default).GetAwaiter().GetResult();
            Assert.That(results, Is.EqualTo(new[] { new WineUtil.CommandResult(0, "a"), new WineUtil.CommandResult(1, "b"), new WineUtil.CommandResult(0, "c d") }));

            var info = OsUtil.GetRuntimeInfoAsync(OsType.LinuxWine).GetAwaiter().GetResult();
            Assert.That(info.KernelVersion, Is.EqualTo(Run("/bin/uname", "-r").output.Trim()));
            Assert.That(info.Architecture, Is.EqualTo(Run("/bin/uname", "-m").output.Trim()));
            Assert.That(info.OsVersion, Is.Not.Empty.And.Not.Contain("PRETTY_NAME"));
            var cpu = Run("/bin/grep", "-m1 \"model name\" /proc/cpuinfo").output.Split(':');
            Assert.That(info.Cpu, Is.EqualTo(cpu.Length == 2 ? cpu[1].Trim() : "Unknown"));
        }

        [Test]
        public void TestWineNativeExec()
        {
            var exe = Path.Combine(TestContext.CurrentContext.TestDirectory, "WineNativeExec.exe");
            var (exitCode, output) = Run("mono", $"\"{exe}\" /bin/sh -c \"echo out; echo err >&2; exit 3\"");
            Assert.That(exitCode, Is.EqualTo(3));
            Assert.That(output, Is.EqualTo("out\nerr\n"));

            Assert.That(Run("mono", $"\"{exe}\"").exitCode, Is.EqualTo(255));
        }

        /// <summary>
        /// A prefix set to an older Windows, without the version number values, still starts.
        /// </summary>
        [Test]
        public void TestOlderWindowsVersion()
        {
            using var key = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion", true)!;
            key.DeleteValue("CurrentMajorVersionNumber");
            key.DeleteValue("CurrentMinorVersionNumber");
            key.Flush();
            var exe = Path.Combine(TestContext.CurrentContext.TestDirectory, "WineBootloader.exe");
            var (exitCode, output) = Run("mono", $"\"{exe}\" --runtime-help");
            key.SetValue("CurrentMajorVersionNumber", 10);
            key.SetValue("CurrentMinorVersionNumber", 0);
            Assert.That(exitCode, Is.EqualTo(0));
            Assert.That(output, Does.Contain("--runtime-app-list"));
        }

        /// <summary>
        /// Runs a program to its end; a .NET one under the same Mono settings as the tests.
        /// </summary>
        private static (int exitCode, string output) Run(string program, string arguments)
        {
            var config = Path.Combine(WineUtil.GetWinePrefixPathNative()!, "mono-config");
            var info = new ProcessStartInfo(program, program == "mono" ? $"--config \"{config}\" {arguments}" : arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            using var process = Process.Start(info)!;
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return (process.ExitCode, output);
        }
    }
}
