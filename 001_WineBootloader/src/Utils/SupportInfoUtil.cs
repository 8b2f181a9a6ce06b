using System;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;

namespace WineBootloader.Utils;

/// <summary>
/// Collects what support needs into one zip: the runtime information, the bootloader's settings
/// and the runtime's logs.
/// </summary>
internal static class SupportInfoUtil
{
    /// <summary>
    /// The user's home folder, where the command line's default zip goes too.
    /// </summary>
    public static string GetDefaultSupportInfoDirectory() => WineUtil.FromNativePath("~");

    /// <summary>
    /// A file that cannot be read is logged and skipped; failing to create the zip throws.
    /// </summary>
    public static async Task SaveAsync(string zipPath, CancellationToken cancel = default)
    {
        using var stream = new FileStream(zipPath, FileMode.CreateNew, FileAccess.Write);
        using var archive = new ZipArchive(stream, ZipArchiveMode.Create);

        var runtimeInfo = await OsUtil.GetRuntimeInfoAsync(OsUtil.DetermineOs(), cancel).ConfigureAwait(false);
        var text = new StringWriter();
        runtimeInfo.SerializeToText(text);
        archive.CreateEntryFromText("runtime-info.txt", text.ToString());

        void Skip(string file, Exception e) => Log.Logger.Warning(e, $"Skipped {file}");

        await archive.CreateEntriesFromFolderAsync(SpecialFolders.GetAppDataPath(), "settings", recursive: true, handleError: Skip, cancelToken: cancel).ConfigureAwait(false);

        // The session log folders all lie in the parent of this session's one.
        var logsDir = Path.GetDirectoryName(WineUtil.GetRuntimeSessionLogDir() ?? "");
        if (!string.IsNullOrEmpty(logsDir) && Directory.Exists(logsDir))
        {
            await archive.CreateEntriesFromFolderAsync(logsDir, "logs", recursive: true, handleError: Skip, cancelToken: cancel).ConfigureAwait(false);
        }
    }
}
