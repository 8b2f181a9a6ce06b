/*
 * Downloads a URL into a directory, streaming the body to disk in 81920-byte chunks with throttled
 * progress callbacks. The public DownloadAsync builds a handler that takes credentials from the
 * URL's user info and a proxy from environment variables. It then reads only the headers and names
 * the file from Content-Disposition or the URL's last segment. The response goes to an overload
 * that opens the content stream, which in turn feeds the copy loop; the cancellation token flows
 * through every step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace WineBootloader.Utils
{
  internal static class HttpDownloader
  {
    public static async Task<FileInfo> DownloadAsync(
      string downloadUrl,
      string destinationDirectory,
      ProgressChangedHandler progressHandler = null,
      CancellationToken cancel = default)
    {
      // HttpClient disposes this handler along with itself.
      HttpClientHandler httpClientHandler = GetHttpClientHandler(downloadUrl);
      using (HttpClient httpClient = new HttpClient(httpClientHandler))
      {
        // ResponseHeadersRead returns as soon as the headers arrive, so the body is streamed
        // rather than buffered in memory.
        using (HttpResponseMessage response = await httpClient.GetAsync(downloadUrl, HttpCompletionOption.ResponseHeadersRead, cancel).ConfigureAwait(false))
        {
          // A non-success status throws before any file is created.
          response.EnsureSuccessStatusCode();
          // An existing file of the same name is overwritten, because the stream below uses
          // FileMode.Create.
          string destinationFilePath = Path.Combine(destinationDirectory, GetRemoteFileName(response, downloadUrl));
          await DownloadAsync(response, destinationFilePath, progressHandler, cancel).ConfigureAwait(false);
          return new FileInfo(destinationFilePath);
        }
      }
    }

    private static async Task DownloadAsync(
      HttpResponseMessage response,
      string destinationFilePath,
      ProgressChangedHandler progressHandler = null,
      CancellationToken cancel = default)
    {
      response.EnsureSuccessStatusCode();
      using (Stream remoteStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
        await DownloadAsync(response.Content.Headers.ContentLength, remoteStream, destinationFilePath, progressHandler, cancel).ConfigureAwait(false);
    }

    private static async Task DownloadAsync(
      long? totalLength,
      Stream remoteStream,
      string localFilePath,
      ProgressChangedHandler progressHandler = null,
      CancellationToken cancel = default)
    {
      // The final true requests asynchronous I/O for the file stream.
      using (FileStream localFileStream = new FileStream(localFilePath, FileMode.Create, FileAccess.Write, FileShare.None, 81920, true))
      {
        long totalBytesRead = 0;
        byte[] buffer = new byte[81920];
        // Milliseconds; the int subtraction below still gives the right interval when TickCount
        // wraps.
        int lastUpdate = Environment.TickCount;
        while (true)
        {
          int bytesRead = await remoteStream.ReadAsync(buffer, 0, buffer.Length, cancel).ConfigureAwait(false);
          // A read of zero bytes marks the end of the stream.
          if (bytesRead != 0)
          {
            await localFileStream.WriteAsync(buffer, 0, bytesRead, cancel).ConfigureAwait(false);
            totalBytesRead += bytesRead;
            int tickCount = Environment.TickCount;
            // Limits progress reports to at most one per 100 ms.
            if (tickCount - lastUpdate >= 100)
            {
              FireProgressChanged(progressHandler, totalBytesRead, totalLength);
              lastUpdate = tickCount;
            }
          }
          else
            break;
        }
        // The report after the loop ensures the handler always sees the final total, e.g. 100
        // percent when the length is known.
        FireProgressChanged(progressHandler, totalBytesRead, totalLength);
      }
    }

    private static void FireProgressChanged(
      ProgressChangedHandler progressHandler,
      long totalBytesRead,
      long? totalLength)
    {
      if (progressHandler == null)
        return;
      int percent = 0;
      // Multiplying before dividing keeps precision: 40960 of 81920 bytes gives 4096000 / 81920 =
      // 50.
      if (totalLength.HasValue && totalLength.Value > 0)
        percent = (int) (totalBytesRead * 100L / totalLength.Value);
      progressHandler(totalBytesRead, percent);
    }

    internal static string GetRemoteFileName(HttpResponseMessage response, string downloadUrl)
    {
      // Strips surrounding quotes, so "\"setup.exe\"" becomes setup.exe.
      string remoteFileName = response.Content.Headers.ContentDisposition?.FileName?.Trim('"');
      if (string.IsNullOrEmpty(remoteFileName))
        remoteFileName = Uri.UnescapeDataString((response.RequestMessage?.RequestUri ?? new Uri(downloadUrl)).Segments.Last());
      // Drops any directory part, so the file stays in the destination directory; a URL ending in
      // "/" gives an empty name and throws.
      remoteFileName = Path.GetFileName(remoteFileName);
      if (string.IsNullOrEmpty(remoteFileName))
        throw new ApplicationException("Cannot determine remote filename from Content-Disposition or the download URL");
      return remoteFileName;
    }

    private static HttpClientHandler GetHttpClientHandler(string url)
    {
      Uri uri = new Uri(url);
      NetworkCredential credential = null;
      if (!string.IsNullOrEmpty(uri.UserInfo))
      {
        // User info of the form user:password becomes credentials, unescaped from the URL's
        // percent encoding; without a colon no credential is set.
        int colonIndex = uri.UserInfo.IndexOf(':');
        if (colonIndex >= 0)
          credential = new NetworkCredential(Uri.UnescapeDataString(uri.UserInfo.Substring(0, colonIndex)), Uri.UnescapeDataString(uri.UserInfo.Substring(colonIndex + 1)));
      }
      HttpClientHandler httpClientHandler = new HttpClientHandler()
      {
        Credentials = credential
      };
      // https_proxy is checked first, then http_proxy, then all_proxy; the first non-empty one is
      // used whatever the URL's scheme.
      if (httpClientHandler.SupportsProxy)
      {
        string proxyUri = new[] { Environment.GetEnvironmentVariable("https_proxy"), Environment.GetEnvironmentVariable("http_proxy"), Environment.GetEnvironmentVariable("all_proxy") }.FirstOrDefault(s => !string.IsNullOrEmpty(s));
        if (!string.IsNullOrEmpty(proxyUri))
        {
          httpClientHandler.UseProxy = true;
          // Local addresses bypass the proxy; WebProxy treats each comma-separated no_proxy entry
          // as a regular expression.
          httpClientHandler.Proxy = new WebProxy(new Uri(proxyUri), true, Environment.GetEnvironmentVariable("no_proxy")?.Split(','));
        }
      }
      return httpClientHandler;
    }

    /// <summary>
    /// The percentage is 0 whenever the total length is unknown or zero.
    /// </summary>
    public delegate void ProgressChangedHandler(
      long totalBytesDownloaded,
      int progressPercentage);
  }
}
