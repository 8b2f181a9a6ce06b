/*
 * Tests fix how ShortcutUtil.FindAppShortcut picks one shortcut from a list of .lnk paths for an
 * application description. Matching compares the description with each shortcut's file name,
 * ignoring case. An exact unversioned name is preferred. Otherwise the highest version among names
 * that extend the description is chosen. Names with unrelated suffixes never match. Every case
 * runs through Check, which resolves targets by swapping the extension, so no real shortcut files
 * are read.
 */
namespace WineBootloader.Tests
{
    using System.IO;
    using NUnit.Framework;
    using WineBootloader.Utils;

    class TestShortcutUtil
    {
        [Test]
        public void TestSimple()
        {
            Check(
                "Pelrivia Bluetooth Analyzer",
                new string[] { "c:\\shortcuts\\Pelrivia Bluetooth Analyzer.lnk" },
                true,
                "c:\\shortcuts\\Pelrivia Bluetooth Analyzer.exe",
                "Pelrivia Bluetooth Analyzer");
        }

        [Test]
        public void TestNoShortcut()
        {
            Check(
                "Pelrivia Bluetooth Analyzer",
                new string[] { },
                false,
                null,
                null);
        }

        [Test]
        public void TestNoMatch()
        {
            // A description matches only a name that adds nothing else, so suffixes such as (WiFi)
            // 1.0 or (HDT) are not taken as versions and no shortcut is picked.
            Check(
                "pelrivia bluetooth analyzer",
                new string[] {
                    "c:\\shortcuts\\Pelrivia Bluetooth Qualifier.lnk",
                    "c:\\shortcuts\\Pelrivia Bluetooth Analyzer (WiFi) 1.0.lnk",
                    "c:\\shortcuts\\Pelrivia Bluetooth Analyzer (WiFi) 1.1.lnk",
                    "c:\\shortcuts\\Pelrivia Bluetooth Analyzer (WiFi) 1.2.lnk",
                    "c:\\shortcuts\\Pelrivia Bluetooth Analyzer (HDT).lnk" },
                false,
                null,
                null);
        }

        [Test]
        public void TestCasing()
        {
            // Matching ignores case, yet the returned description keeps the casing of the shortcut
            // file's own name.
            Check(
                "pelrivia bluetooth analyzer",
                new string[] { "c:\\shortcuts\\Pelrivia Bluetooth Analyzer.lnk" },
                true,
                "c:\\shortcuts\\Pelrivia Bluetooth Analyzer.exe",
                "Pelrivia Bluetooth Analyzer");
        }

        [Test]
        public void TestExactMatch()
        {
            // An exact name is chosen over the longer names that start with it, wherever it sits
            // in the list.
            Check(
                "pelrivia bluetooth analyzer",
                new string[] {
                    "c:\\shortcuts\\Pelrivia Bluetooth Qualifier.lnk",
                    "c:\\shortcuts\\Pelrivia Bluetooth Analyzer.lnk",
                    "c:\\shortcuts\\Pelrivia Bluetooth Analyzer (WiFi) 1.0.lnk",
                    "c:\\shortcuts\\Pelrivia Bluetooth Analyzer (WiFi) 1.1.lnk",
                    "c:\\shortcuts\\Pelrivia Bluetooth Analyzer (WiFi) 1.2.lnk",
                    "c:\\shortcuts\\Pelrivia Bluetooth Analyzer (HDT).lnk" },
                true,
                "c:\\shortcuts\\Pelrivia Bluetooth Analyzer.exe",
                "Pelrivia Bluetooth Analyzer");
        }

        [Test]
        public void TestVersioning()
        {
            // Among versioned names the highest version wins whatever the list order: 9002 beats
            // 9000 and 9001 even though it is listed second.
            Check(
                "pelrivia bluetooth Qualifier",
                new string[] {
                    "c:\\shortcuts\\Pelrivia Bluetooth Qualifier 2024-2.9000.lnk",
                    "c:\\shortcuts\\Pelrivia Bluetooth Qualifier 2024-2.9002.lnk",
                    "c:\\shortcuts\\Pelrivia Bluetooth Qualifier 2024-2.9001.lnk" },
                true,
                "c:\\shortcuts\\Pelrivia Bluetooth Qualifier 2024-2.9002.exe",
                "Pelrivia Bluetooth Qualifier 2024-2.9002");
        }

        [Test]
        public void TestVersioningMixMatchUnversioned()
        {
            // When an unversioned shortcut exists it is preferred over every versioned one,
            // including the newest.
            Check(
                "pelrivia bluetooth Qualifier",
                new string[] {
                    "c:\\shortcuts\\Pelrivia Bluetooth Qualifier.lnk",
                    "c:\\shortcuts\\Pelrivia Bluetooth Qualifier 2024-2.9000.lnk",
                    "c:\\shortcuts\\Pelrivia Bluetooth Qualifier 2024-2.9002.lnk",
                    "c:\\shortcuts\\Pelrivia Bluetooth Qualifier 2024-2.9001.lnk" },
                true,
                "c:\\shortcuts\\Pelrivia Bluetooth Qualifier.exe",
                "Pelrivia Bluetooth Qualifier");
        }

        [Test]
        public void TestVersioningMixMatchVersionedSpecific()
        {
            // A description that names a full version selects exactly that shortcut, not the
            // newest one.
            Check(
                "pelrivia bluetooth Qualifier 2024-2.9001",
                new string[] {
                    "c:\\shortcuts\\Pelrivia Bluetooth Qualifier.lnk",
                    "c:\\shortcuts\\Pelrivia Bluetooth Qualifier 2024-2.9000.lnk",
                    "c:\\shortcuts\\Pelrivia Bluetooth Qualifier 2024-2.9002.lnk",
                    "c:\\shortcuts\\Pelrivia Bluetooth Qualifier 2024-2.9001.lnk" },
                true,
                "c:\\shortcuts\\Pelrivia Bluetooth Qualifier 2024-2.9001.exe",
                "Pelrivia Bluetooth Qualifier 2024-2.9001");
        }

        [Test]
        public void TestVersioningMixMatchVersionedPartial()
        {
            // A partial version acts as a prefix: 2024-2 matches all three versioned names, and
            // the highest, 2024-2.9002, is returned.
            Check(
                "pelrivia bluetooth Qualifier 2024-2",
                new string[] {
                    "c:\\shortcuts\\Pelrivia Bluetooth Qualifier.lnk",
                    "c:\\shortcuts\\Pelrivia Bluetooth Qualifier 2024-2.9000.lnk",
                    "c:\\shortcuts\\Pelrivia Bluetooth Qualifier 2024-2.9002.lnk",
                    "c:\\shortcuts\\Pelrivia Bluetooth Qualifier 2024-2.9001.lnk" },
                true,
                "c:\\shortcuts\\Pelrivia Bluetooth Qualifier 2024-2.9002.exe",
                "Pelrivia Bluetooth Qualifier 2024-2.9002");
        }

        [Test]
        public void TestVersioningMixMatchVersionedOtherFormat()
        {
            // The same choice holds when the version sits in parentheses: (2024-2) selects
            // (2024-2.9002), so the closing bracket in the description does not block the match.
            Check(
                "pelrivia bluetooth Qualifier (2024-2)",
                new string[] {
                    "c:\\shortcuts\\Pelrivia Bluetooth Qualifier.lnk",
                    "c:\\shortcuts\\Pelrivia Bluetooth Qualifier (2024-2.9000).lnk",
                    "c:\\shortcuts\\Pelrivia Bluetooth Qualifier (2024-2.9002).lnk",
                    "c:\\shortcuts\\Pelrivia Bluetooth Qualifier (2024-2.9001).lnk" },
                true,
                "c:\\shortcuts\\Pelrivia Bluetooth Qualifier (2024-2.9002).exe",
                "Pelrivia Bluetooth Qualifier (2024-2.9002)");
        }

        private static void Check(string description, System.Collections.Generic.IEnumerable<string> shortcuts, bool expectedResult, string expectedTarget, string expectedTargetDescription)
        {
            // The resolver maps a shortcut to its target by swapping .lnk for .exe, so the
            // expected target is the chosen shortcut's path with that extension; the third out
            // value is discarded.
            bool result = ShortcutUtil.FindAppShortcut(
                description,
                shortcuts,
                shortcut => Path.ChangeExtension(shortcut, ".exe"),
                out string target,
                out string targetDescription,
                out _);
            Assert.That(result, Is.EqualTo(expectedResult));
            // Target and description are checked only on success, since nothing is expected of
            // them when no shortcut matches.
            if (expectedResult)
            {
                Assert.That(target, Is.EqualTo(expectedTarget));
                Assert.That(targetDescription, Is.EqualTo(expectedTargetDescription));
            }
        }
    }
}
