/*
 * Checks that MsiShortcutUtil.ParseRawText can take the raw contents of a shortcut read as text,
 * mixed with binary noise and short path fragments. From that text it must return the full path of
 * the application executable. It must not return the working directory or the path under
 * C:\windows\Installer that come after it.
 */
namespace WineBootloader.Tests
{
    using NUnit.Framework;
    using WineBootloader.Utils;

    class TestMsiShortcutUtil
    {
        [Test]
        public void TestSpecialChars()
        {
            string result = MsiShortcutUtil.ParseRawText(
                "L�F��O� �:i��+00�#Z:\\41�Z�.home �Z�.�Z�Jhome@1�Z#Fjdoe(�Z#F�Z�Jjdoe:1�Z�J.local$�Z�J�Z�J.local<1�Z�Jpelrivia&�Z�J�Z�Jpelrivia<1�Z�Jruntime&�Z�J�Z�Jruntime41�Z�Jdata �Z�J�Z�Jdata`1�Z�JProgram Files (x86)>�Z�J�Z�JProgram Files (x86)\"<1�Z�JPelrivia&�Z�J�Z�JPelriviav1�Z�JPelrivia Bluetooth AnalyzerL�Z�J�Z�JPelrivia Bluetooth Analyzer*~2Pelrivia.BluetoothAnalyzer.exeRPelrivia.BluetoothAnalyzer.exe,�-��IaQZ:\\home\\jdoe-test\\.local\\pelrivia\\runtime\\data\\Program Files (x86)\\Pelrivia\\Pelrivia Bluetooth Analyzer\\Pelrivia.BluetoothAnalyzer.exeeZ:\\home\\jdoe-test\\.local\\pelrivia\\runtime\\data\\Program Files (x86)\\Pelrivia\\Pelrivia Bluetooth Analyzer\\XC:\\windows\\Installer\\{3E2487D3-FE3C-4DED-85B4-12335C16A533}\\_6CCB8BBAD409F79BD147F2.exe");

            // The expected value is the first complete path in the text, with its backslashes kept
            // as single separators.
            Assert.That(result, Is.EqualTo(@"Z:\home\jdoe-test\.local\pelrivia\runtime\data\Program Files (x86)\Pelrivia\Pelrivia Bluetooth Analyzer\Pelrivia.BluetoothAnalyzer.exe"));
        }
    }
}
