namespace WineBootloader.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.IO.Compression;
    using NUnit.Framework;
    using WineBootloader.Utils.Ini;

    /// <summary>
    /// macOS desktop integration and updates, called directly: the tests cannot create the Mac
    /// marker that OsUtil looks for.
    /// </summary>
    class TestMacIntegration
    {
        private static readonly string Bundle = Path.Combine(Environment.GetEnvironmentVariable("HOME")!, "Applications", "Fake App.app", "Contents");

        private static void Update()
        {
            var exe = new FileAssociationExe("fake", FakeAppTests.Description, FakeAppTests.Setup.Value, "setup");
            var apps = new[] { new FileAssociationApp(exe, new[] { ("fake", "PelriviaFake.Document") }) };
            WineFileAssociationsOsx.UpdateAsync(apps, false, true, default).GetAwaiter().GetResult();
        }

        [Test]
        public void TestAssociationsUpdateAndRemove()
        {
            Update();
            var plist = File.ReadAllText(Path.Combine(Bundle, "Info.plist"));
            Assert.That(plist, Does.Contain("<string>com.pelrivia.fake</string>").And.Contain("<string>pelrivia-fake</string>")
                .And.Contain("<string>AppIcon</string>").And.Contain("<string>PelriviaFake.Document</string>"));
            using (var test = Process.Start("test", $"-x \"{Path.Combine(Bundle, "MacOS", "pelrivia-fake")}\"")!)
            {
                test.WaitForExit();
                Assert.That(test.ExitCode, Is.EqualTo(0));
            }
            var icon = File.ReadAllBytes(Path.Combine(Bundle, "Resources", "AppIcon.icns"));
            Assert.That(System.Text.Encoding.ASCII.GetString(icon, 0, 4) + System.Text.Encoding.ASCII.GetString(icon, 8, 4), Is.EqualTo("icnsic11"));
            Assert.That(WineFileAssociationsOsx.AreAssociationsCreated("fake", FakeAppTests.Description), Is.True);
            Assert.That(WineFileAssociationsOsx.AreAssociationsCreated("other", FakeAppTests.Description), Is.False);

            WineFileAssociationsOsx.RemoveAsync(FakeAppTests.Description, false, default).GetAwaiter().GetResult();
            Assert.That(Directory.Exists(Bundle), Is.False);
            Assert.That(WineFileAssociationsOsx.AreAssociationsCreated("fake", FakeAppTests.Description), Is.False);
        }

        [Test]
        public void TestCleanup()
        {
            Update();
            WineFileAssociationsOsx.CleanupAsync(FakeAppTests.Config(), default, false).GetAwaiter().GetResult();
            Assert.That(Directory.Exists(Bundle), Is.False);
        }

        /// <summary>
        /// A copy of the bundle stand-in, and a feed whose newest item is version 2.0.
        /// </summary>
        private static (string bundle, string feed) PrepareUpdate()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var bundle = Path.Combine(folder, "Pelrivia Runtime.app");
            Directory.CreateDirectory(folder);
            using (var copy = Process.Start("cp", $"-r \"{TestLinuxIntegration.Root}/stubs/mac/Pelrivia Runtime.app\" \"{folder}/\"")!)
                copy.WaitForExit();
            Environment.SetEnvironmentVariable("PELRIVIA_RUNTIMEBUNDLEDIR", bundle);

            using (var zip = ZipFile.Open(Path.Combine(folder, "Runtime-2.0.zip"), ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry("Pelrivia Runtime.app/Contents/Info.plist").Open()))
                writer.Write(File.ReadAllText(Path.Combine(bundle, "Contents", "Info.plist")).Replace("<string>1.0</string>", "<string>2.0</string>"));
            File.WriteAllText(Path.Combine(folder, "appcast.xml"),
                "<rss version=\"2.0\" xmlns:sparkle=\"http://www.andymatuschak.org/xml-namespaces/sparkle\"><channel>" +
                "<item><sparkle:version>1.0</sparkle:version><enclosure url=\"Runtime-1.0.zip\"/></item>" +
                "<item><enclosure url=\"Runtime-2.0.zip\" sparkle:version=\"2.0\"/></item></channel></rss>");
            return (bundle, $"file://{folder}/appcast.xml");
        }

        [Test]
        public void TestUpdateCheck()
        {
            var (bundle, feed) = PrepareUpdate();
            Assert.That(WineUpdaterOsx.CheckForUpdateAsync(false, feed, default).GetAwaiter().GetResult(), Is.True);

            var plist = Path.Combine(bundle, "Contents", "Info.plist");
            File.WriteAllText(plist, File.ReadAllText(plist).Replace("<string>1.0</string>", "<string>2.0</string>"));
            Assert.That(WineUpdaterOsx.CheckForUpdateAsync(false, feed, default).GetAwaiter().GetResult(), Is.False);

            Assert.That(() => WineUpdaterOsx.CheckForUpdateAsync(false, feed + ".missing", default).GetAwaiter().GetResult(),
                Throws.TypeOf<WineUpdaterException>().With.Message.EqualTo("Cannot perform update check, check internet connection."));

            Environment.SetEnvironmentVariable("PELRIVIA_RUNTIME_IN_PLACE", "1");
            try
            {
                Assert.That(() => WineUpdaterOsx.CheckForUpdateAsync(false, feed, default).GetAwaiter().GetResult(),
                    Throws.TypeOf<WineUpdaterException>().With.Message.EqualTo("Cannot perform update check when App is inside the DMG."));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PELRIVIA_RUNTIME_IN_PLACE", null);
            }
        }

        [Test]
        public void TestUpdateApply()
        {
            var (bundle, feed) = PrepareUpdate();
            WineUpdaterOsx.UpdateAsync(false, feed, default).GetAwaiter().GetResult();
            Assert.That(File.ReadAllText(Path.Combine(bundle, "Contents", "Info.plist")), Does.Contain("<key>CFBundleVersion</key>\n\t<string>2.0</string>"));
        }
    }
}
