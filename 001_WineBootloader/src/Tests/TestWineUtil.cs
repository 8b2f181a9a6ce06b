/*
 * Tests that WineUtil.ExpandEnvironmentVariablesInPath replaces a %NAME% reference with the
 * variable's value. This holds whether the reference starts the path or sits after a prefix. A
 * trailing backslash in the value must not leave a doubled separator.
 */
namespace WineBootloader.Tests
{
    using System;
    using NUnit.Framework;
    using WineBootloader.Utils;

    class TestWineUtil
    {
        [Test]
        public void TestExpandProgramFiles()
        {
            CheckExpand(
                "PELRIVIA_RUNTIMEDATADIR",
                @"Z:\home\pelrivia\.local\pelrivia\runtime\data",
                @"%PELRIVIA_RUNTIMEDATADIR%\Program Files",
                @"Z:\home\pelrivia\.local\pelrivia\runtime\data\Program Files");
        }

        [Test]
        public void TestExpandProgramFiles86WithExtraSlashes()
        {
            // The value ends in a backslash and the remainder of the raw path begins with one, yet
            // the result has data\Program Files (x86) with a single separator.
            CheckExpand(
                "PELRIVIA_RUNTIMEDATADIR",
                @"Z:\home\pelrivia\.local\pelrivia\runtime\data\",
                @"%PELRIVIA_RUNTIMEDATADIR%\Program Files (x86)",
                @"Z:\home\pelrivia\.local\pelrivia\runtime\data\Program Files (x86)");
        }

        [Test]
        public void TestExpandMiddle()
        {
            CheckExpand(
                "PELRIVIA_RUNTIMEDATADIR",
                @"Z:\home\pelrivia\.local\pelrivia\runtime\data\",
                @"\\dosdevice\%PELRIVIA_RUNTIMEDATADIR%\Program Files (x86)",
                @"\\dosdevice\Z:\home\pelrivia\.local\pelrivia\runtime\data\Program Files (x86)");
        }

        private static void CheckExpand(string envName, string envValue, string raw, string expected)
        {
            // This sets the variable for the whole process, and it stays set after the test. Each
            // case sets it again before expanding, so the order in which tests run does not
            // matter.
            Environment.SetEnvironmentVariable(envName, envValue);
            Assert.That(WineUtil.ExpandEnvironmentVariablesInPath(raw), Is.EqualTo(expected));
        }
    }
}
