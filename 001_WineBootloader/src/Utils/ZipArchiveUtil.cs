/*
 * Adds files, text and folder trees to a ZipArchive and extracts them again, copying
 * asynchronously with cancellation and carrying last-write times across. Packing runs from
 * CreateEntriesFromFolderAsync through CreateEntriesFromFilesAsync to CreateEntryFromFileAsync,
 * which also adds a directory entry the first time each subfolder appears. Extraction runs from
 * ExtractToDirectoryAsync through EnumerateFiles to ExtractToFileAsync and rejects any entry whose
 * path resolves outside the target folder. Folder filtering compares entry names after turning the
 * alternate separator into the platform separator.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace WineBootloader.Utils
{
    public static class ZipArchiveUtil
    {
        // Like archive.CreateEntryFromFile except copying is done async and with cancellation support
        public static async Task CreateEntryFromFileAsync(this ZipArchive archive, string localFilePath, string archiveFileName, CompressionLevel compression = CompressionLevel.Optimal, CancellationToken cancelToken = default)
        {
            var entry = archive.CreateEntry(archiveFileName, compression);
            // The entry takes the local file's timestamp; FileShare.ReadWrite lets the file be
            // read while another process still has it open for writing.
            entry.LastWriteTime = File.GetLastWriteTime(localFilePath);
            using (var dst = entry.Open())
            using (var src = File.Open(localFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // The entry already exists, so a cancelled or failed copy leaves it partly written
                // in the archive.
                await src.CopyToAsync(dst, 81920, cancelToken).ConfigureAwait(false);
            }
        }

        public static void CreateEntryFromText(this ZipArchive archive, string archiveFileName, string text, CompressionLevel compression = CompressionLevel.Optimal)
        {
            using var dst = archive.CreateEntry(archiveFileName, compression).Open();
            // The writer is declared after the entry stream, so it is disposed first and flushes
            // the text before the entry stream closes.
            using var writer = new StreamWriter(dst);
            writer.Write(text);
        }

        public static Task CreateEntriesFromFolderAsync(this ZipArchive archive, string localFolderPath, string archiveFolderName, string searchPattern = "*", Func<string, bool>? acceptFile = null, bool recursive = false, Action<string, Exception>? handleError = null, CancellationToken cancelToken = default)
        {
            // Without a filter every file the search pattern finds is taken.
            acceptFile ??= _ => true;
            var searchOption = recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            // Create archive files
            var localFilesPaths = Directory.EnumerateFiles(localFolderPath, searchPattern, searchOption).Where(acceptFile);
            // Passing null for continueAfter means the folder is never cut short; the lazy file
            // query runs as entries are written.
            return archive.CreateEntriesFromFilesAsync(localFolderPath, localFilesPaths, archiveFolderName, null, handleError, cancelToken);
        }

        public static async Task CreateEntriesFromFilesAsync(this ZipArchive archive, string localFolderPath, IEnumerable<string> localFilesPaths, string archiveFolderName, Func<string, bool>? continueAfter = null, Action<string, Exception>? handleError = null, CancellationToken cancelToken = default)
        {
            // Made full so that Replace below can find it inside each file's full path.
            localFolderPath = Path.GetFullPath(localFolderPath);
            continueAfter ??= _ => true;
            var zipFolders = new HashSet<string>();
            // Example: folder C:\data, file C:\data\logs\a.txt and archiveFolderName out give
            // entry out\logs\a.txt and subfolder out\logs.
            foreach (var localFilePath in localFilesPaths)
            {
                // The path is made full like localFolderPath, then relative to it. Replace removes
                // every occurrence, not just a leading prefix.
                var archiveFilePath = Path.Combine(archiveFolderName, Path.GetFullPath(localFilePath).Replace(localFolderPath, "").TrimStart(PathUtil.AllSeparatorChars));
                var destinationSubfolder = Path.GetDirectoryName(archiveFilePath);
                // The set makes each subfolder get only one directory entry per call; its
                // timestamp comes from the local directory holding the file.
                if (!string.IsNullOrEmpty(destinationSubfolder) && zipFolders.Add(destinationSubfolder))
                {
                    // Workaround to keep empty folders, while also keeping modification dates meaningful.
                    archive.CreateEntry(destinationSubfolder.EnsureEndsWith('\\')).LastWriteTime = Directory.GetLastWriteTime(Path.GetDirectoryName(localFilePath));
                }
                // Any exception, cancellation included, goes to handleError when one is given and
                // the loop moves on; otherwise it is rethrown and stops the whole run.
                try
                {
                    await archive.CreateEntryFromFileAsync(localFilePath, archiveFilePath, cancelToken: cancelToken).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    if (handleError != null) { handleError(localFilePath, ex); }
                    else { throw; }
                }
                // Called after every file, failed ones included; returning false stops before the
                // next file.
                if (!continueAfter(localFilePath))
                {
                    break;
                }
            }
        }

        public static async Task ExtractToFileAsync(this ZipArchiveEntry archiveEntry, string destinationFileName, bool overwrite = false, CancellationToken cancelToken = default)
        {
            if (archiveEntry == null)
            {
                throw new ArgumentNullException(nameof(archiveEntry));
            }
            if (destinationFileName == null)
            {
                throw new ArgumentNullException(nameof(destinationFileName));
            }
            // With overwrite false, CreateNew makes the open throw if the destination file already
            // exists.
            var fileMode = overwrite ? FileMode.Create : FileMode.CreateNew;
            using (var destination = File.Open(destinationFileName, fileMode, FileAccess.Write, FileShare.None))
            using (var source = archiveEntry.Open())
            {
                await source.CopyToAsync(destination, 81920, cancelToken).ConfigureAwait(false);
            }
            // Set after both streams are closed so that writing the content cannot change the
            // timestamp again.
            File.SetLastWriteTime(destinationFileName, archiveEntry.LastWriteTime.DateTime);
        }

        /// <summary>
        /// Existing files are not overwritten, and without recursive only files directly inside
        /// zipFolderName are extracted.
        /// </summary>
        public static async Task ExtractToDirectoryAsync(this ZipArchive archive, string localFolderPath, string zipFolderName, string searchPattern = "*", Func<ZipArchiveEntry, bool>? acceptEntry = null, bool recursive = false, CancellationToken cancelToken = default)
        {
            localFolderPath = Path.GetFullPath(localFolderPath);
            if (!Directory.Exists(localFolderPath))
            {
                Directory.CreateDirectory(localFolderPath);
            }

            var folders = new List<(string Folder, DateTime LastWriteTime)>();
            foreach (var entry in archive.EnumerateFiles(zipFolderName, searchPattern, recursive))
            {
                if (acceptEntry != null && !acceptEntry(entry))
                {
                    continue;
                }
                // Strips the folder prefix from the entry name. Example: entry data/x/a.txt,
                // zipFolderName data and folder C:\out give C:\out\x\a.txt.
                var destinationFilePath = Path.GetFullPath(Path.Combine(localFolderPath, entry.FullName.Substring(zipFolderName.Length).TrimStart(PathUtil.AllSeparatorChars)));
                // Blocks names with ".." segments or rooted parts that would write outside
                // localFolderPath.
                if (!IsWithinFolder(destinationFilePath, localFolderPath))
                {
                    throw new IOException($"Zip entry '{entry.FullName}' resolves outside of the destination folder.");
                }
                var destinationSubfolder = Path.GetDirectoryName(destinationFilePath);
                // Only the deepest directory created for an entry is recorded, with that entry's
                // timestamp; parent folders CreateDirectory makes along the way keep their own
                // times.
                if (!Directory.Exists(destinationSubfolder))
                {
                    Directory.CreateDirectory(destinationSubfolder);
                    folders.Add((destinationSubfolder, entry.LastWriteTime.DateTime));
                }
                await entry.ExtractToFileAsync(destinationFilePath, cancelToken: cancelToken).ConfigureAwait(false);
            }

            // Applied after every file is written, since adding files would otherwise change the
            // directory times again.
            foreach (var folder in folders)
            {
                Directory.SetLastWriteTime(folder.Folder, folder.LastWriteTime);
            }
        }

        /// <summary>
        /// Yields each distinct folder under zipFolderName once, in the order its first entry
        /// appears.
        /// </summary>
        public static IEnumerable<string> EnumerateFolders(this ZipArchive archive, string zipFolderName, bool recursive = false)
        {
            zipFolderName = NormalizePath(zipFolderName);
            var folders = new HashSet<string>();
            foreach (var entry in archive.Entries)
            {
                var fullName = NormalizePath(entry.FullName);
                // This is a case-sensitive test, unlike the OrdinalIgnoreCase comparison below.
                if (!IsInZipFolder(fullName, zipFolderName)) continue;

                var dirName = NormalizePath(Path.GetDirectoryName(fullName));
                // Entries at the root or directly inside zipFolderName add no folder.
                if (string.IsNullOrEmpty(dirName) || dirName.Equals(zipFolderName, StringComparison.OrdinalIgnoreCase)) continue;

                // In non-recursive mode, directories deeper than one level below zipFolderName
                // stand for their folder one level below it.
                var subfolderEnd = dirName.Length > zipFolderName.Length ? dirName.IndexOf(Path.DirectorySeparatorChar, zipFolderName.Length + 1) : -1;
                // Example: zipFolderName a and directory a\b\c give a\b when not recursive.
                if (!recursive && subfolderEnd > 0) dirName = dirName.Substring(0, subfolderEnd);
                if (folders.Contains(dirName)) continue;

                folders.Add(dirName);
                yield return dirName;
            }
        }

        public static IEnumerable<ZipArchiveEntry> EnumerateFiles(this ZipArchive archive, string zipFolderName, string searchPattern = "*", bool recursive = false)
        {
            zipFolderName = NormalizePath(zipFolderName);
            searchPattern = NormalizePath(searchPattern);
            foreach (var entry in archive.Entries)
            {
                var fullPath = NormalizePath(entry.FullName);
                // Entries ending in a separator are directory entries and are skipped.
                if (fullPath.EndsWith(Path.DirectorySeparatorChar)) continue;
                if (!IsInZipFolder(fullPath, zipFolderName)) continue;

                // From here the path is relative to zipFolderName, which is what the non-recursive
                // check and the pattern see.
                fullPath = fullPath.Substring(zipFolderName.Length).TrimStart(PathUtil.AllSeparatorChars);
                if (!recursive && fullPath.IndexOf(Path.DirectorySeparatorChar) >= 0) continue;

                // The pattern is tested against the relative path, not only the file name.
                if (searchPattern == "*" || searchPattern.WildcardMatch(fullPath))
                {
                    yield return entry;
                }
            }
        }

        /// <summary>
        /// Only the alternate separator is replaced, so on a platform where both separators are the
        /// same the name is unchanged.
        /// </summary>
        private static string NormalizePath(string p) => p.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);

        // "a" holds "a\b" but not "ab\c"; an empty name is the archive's root and holds every entry.
        private static bool IsInZipFolder(string fullName, string zipFolderName) =>
            zipFolderName.Length == 0 || PathUtil.EnsureEndsWithSeparator(fullName).StartsWith(PathUtil.EnsureEndsWithSeparator(zipFolderName));

        /// <summary>
        /// The trailing separator keeps C:\out from matching C:\outside\file; the comparison
        /// ignores case.
        /// </summary>
        private static bool IsWithinFolder(string fullPath, string fullFolderPath)
        {
            var folder = fullFolderPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(folder, StringComparison.OrdinalIgnoreCase);
        }
    }
}
