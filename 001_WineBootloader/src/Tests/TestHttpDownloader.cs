/*
 * Unit tests pin down how HttpDownloader.GetRemoteFileName names a downloaded file. A
 * Content-Disposition filename always wins. Without that header, the last path segment of the
 * response's request URI is used, with the query dropped and percent escapes decoded. A URI that
 * ends in a slash or stops at the host root raises ApplicationException. Each case goes through
 * GetFileName, which builds an in-memory response, so no server is needed.
 */
namespace WineBootloader.Tests
{
    using System.Net.Http;
    using NUnit.Framework;
    using WineBootloader.Utils;

    class TestHttpDownloader
    {
        [Test]
        public void TestContentDispositionIsAuthoritative()
        {
            Assert.That(
                GetFileName(
                    "PelriviaBluetoothAnalyzer_5.0.9707.38818.msi",
                    "https://vendor.example/better_analysis/bta_get.php"),
                Is.EqualTo("PelriviaBluetoothAnalyzer_5.0.9707.38818.msi"));
        }

        [Test]
        public void TestContentDispositionWinsOverUri()
        {
            // Header and final URI disagree: the header must win.
            Assert.That(
                GetFileName(
                    "FromHeader.msi",
                    "https://releases.vendor.example/bta/5.0.9707.38818/FromUri.msi"),
                Is.EqualTo("FromHeader.msi"));
        }

        [Test]
        public void TestFallsBackToFinalUriWhenHeaderMissing()
        {
            Assert.That(
                GetFileName(
                    null,
                    "https://releases.vendor.example/bta/5.0.9707.38818/PelriviaBluetoothAnalyzer_5.0.9707.38818.msi"),
                Is.EqualTo("PelriviaBluetoothAnalyzer_5.0.9707.38818.msi"));
        }

        [Test]
        public void TestFallbackIgnoresQueryString()
        {
            Assert.That(
                GetFileName(
                    null,
                    "https://releases.vendor.example/bta/PelriviaRuntime.dmg?channel=beta"),
                Is.EqualTo("PelriviaRuntime.dmg"));
        }

        [Test]
        public void TestFallbackDecodesPercentEscapes()
        {
            Assert.That(
                GetFileName(null, "https://releases.vendor.example/bta/Pelrivia%20Runtime.dmg"),
                Is.EqualTo("Pelrivia Runtime.dmg"));
        }

        /// <summary>
        /// The fixed request URL that GetFileName passes ends in bta_get.php, yet a missing header
        /// with a directory URI must still throw rather than fall back to that name.
        /// </summary>
        [Test]
        public void TestDirectoryUriThrows()
        {
            Assert.Throws<System.ApplicationException>(() =>
                GetFileName(null, "https://releases.vendor.example/bta/5.0.9707.38818/"));
        }

        [Test]
        public void TestHostRootUriThrows()
        {
            Assert.Throws<System.ApplicationException>(() =>
                GetFileName(null, "https://releases.vendor.example/"));
        }

        static string GetFileName(string contentDispositionFileName, string finalUrl)
        {
            using (HttpResponseMessage response = new HttpResponseMessage())
            {
                // Empty content is attached so the response has content headers on which
                // Content-Disposition can be set.
                response.Content = new ByteArrayContent(new byte[0]);
                // The downloader falls back to this request message's URI as the final address
                // when no header names the file.
                response.RequestMessage = new HttpRequestMessage(HttpMethod.Get, finalUrl);
                if (contentDispositionFileName != null)
                {
                    // The header is added without validation, so the filename goes into the quoted
                    // attachment form exactly as given.
                    response.Content.Headers.TryAddWithoutValidation(
                        "Content-Disposition",
                        "attachment; filename=\"" + contentDispositionFileName + "\"");
                }
                return HttpDownloader.GetRemoteFileName(response, "https://vendor.example/better_analysis/bta_get.php");
            }
        }
    }
}
