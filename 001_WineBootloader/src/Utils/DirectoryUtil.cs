/*
 * Folder helpers for rename probing, deletion, copying and writability checks. Delete reports
 * failures through an optional errorHandler callback rather than throwing, and answers by
 * re-reading existence after a Refresh. DeleteRecursively empties a tree bottom-up through
 * FileUtil.Delete and Delete. CopyDirectoryAsync builds the destination tree from the parent
 * folders of a file list, then copies each file with CopyFileAsync.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace WineBootloader.Utils;

internal static class DirectoryUtil
{
    public static bool CanMove(string path)
    {
        var folder = new DirectoryInfo(path);

        if (!folder.Exists)
        {
            return false;
        }

        try
        {
            // Probes by renaming the folder with a trailing ~. After a successful MoveTo the
            // DirectoryInfo points at the new name, so the finally block sees the ~ and moves the
            // folder back.
            folder.MoveTo($"{folder.FullName}~");

            return true;
        }
        catch
        {
            return false;
        }
        finally
        {
            if (folder.Name.EndsWith("~"))
            {
                folder.MoveTo(path);
            }
        }
    }

    public static bool Delete(string folder, Action<string, Exception>? errorHandler = null, bool recursive = false)
    {
        return Delete(new DirectoryInfo(folder), errorHandler, recursive);
    }

    /// <summary>
    /// A missing folder counts as deleted. Exceptions go to errorHandler instead of propagating,
    /// and the result comes from re-checking existence.
    /// </summary>
    public static bool Delete(this DirectoryInfo folder, Action<string, Exception>? errorHandler = null, bool recursive = false)
    {
        if (!folder.Exists)
        {
            return true;
        }

        try
        {
            folder.Delete(recursive);
        }
        catch (Exception ex)
        {
            errorHandler?.Invoke(folder.FullName, ex);
        }

        // DirectoryInfo caches Exists, so it is refreshed before the result is read.
        folder.Refresh();
        return !folder.Exists;
    }

    public static bool DeleteRecursively(string folder, Action<string, Exception>? errorHandler = null, bool deleteAllOrNone = false)
    {
        // In case a file is passed convert it to a folder
        var file = new FileInfo(folder);

        if (file.Exists)
        {
            FileUtil.Delete(file, errorHandler);
        }

        // If the path was a file, no folder exists there, so the next check returns true.
        var directory = new DirectoryInfo(folder);

        // Already deleted
        if (!directory.Exists)
        {
            return true;
        }

        if (deleteAllOrNone)
        {
            try
            {
                // Renaming first fails while something holds the folder, which is reported as
                // Folder is used; deletion still goes ahead. After a successful rename the
                // DirectoryInfo follows the new ~ path.
                directory.MoveTo($"{directory.FullName}~");
            }
            catch (Exception ex)
            {
                errorHandler?.Invoke(directory.FullName, new IOException("Folder is used", ex));
            }
        }

        // Files go first, each through FileUtil.Delete, so failures are reported per file.
        foreach (var f in directory.EnumerateFiles("*.*", SearchOption.AllDirectories))
        {
            FileUtil.Delete(f, errorHandler);
        }

        // Longest paths come first, so children are deleted before their parents, e.g. a/b/c
        // before a/b. Recursive true covers anything left inside.
        foreach (var subfolder in directory.EnumerateDirectories("*.*", SearchOption.AllDirectories).OrderByDescending(d => d.FullName.Length))
        {
            Delete(subfolder, errorHandler, true);
        }

        Delete(directory, errorHandler, true);

        // Refreshed like in Delete, so the result reflects the deletion.
        directory.Refresh();
        return !directory.Exists;
    }

    /// <summary>
    /// Lists every file under source, in all subfolders, and copies that list.
    /// </summary>
    public static Task<bool> CopyDirectoryAsync(string source, string destination, bool continueOnError = false, Action<string, Exception>? errorHandler = null, bool preserveDate = true, CancellationToken cancel = default)
    {
        return CopyDirectoryAsync(source, Directory.GetFiles(source, "*", SearchOption.AllDirectories), destination, continueOnError, errorHandler, preserveDate, cancel);
    }

    /// <summary>
    /// Works in three passes: create destination folders for each distinct parent of a file, copy
    /// the files, then restore folder dates. Folders that hold no listed file are not created. With
    /// continueOnError false the first failure returns false; otherwise all errors are reported,
    /// and the result is false if any occurred.
    /// </summary>
    public static async Task<bool> CopyDirectoryAsync(string source, IReadOnlyList<string> sourceFiles, string destination, bool continueOnError = false, Action<string, Exception>? errorHandler = null, bool preserveDate = true, CancellationToken cancel = default)
    {
        if (!Directory.Exists(source))
        {
            errorHandler?.Invoke(source, new IOException("Source directory doesn't exist"));

            return false;
        }

        var anyError = false;
        var folders = new List<(string Folder, DateTime LastWriteTime)>();

        foreach (var sourceFolder in sourceFiles.Select(s => Path.GetDirectoryName(s)!).Distinct())
        {
            try
            {
                // Handle sub-directories as long as there are files to copy
                var destinationFolder = PathUtil.ReplacePath(sourceFolder, source, destination);

                // Directory structure already copied
                if (Directory.Exists(destinationFolder))
                {
                    continue;
                }

                Directory.CreateDirectory(destinationFolder);

                // Only newly created folders are queued, so an existing destination folder keeps
                // its own date.
                if (preserveDate)
                {
                    folders.Add((destinationFolder, Directory.GetLastWriteTime(sourceFolder)));
                }
            }
            catch (Exception ex)
            {
                errorHandler?.Invoke(sourceFolder, ex);

                anyError = true;

                if (!continueOnError)
                {
                    // Stop copying as soon as there is an error
                    return false;
                }
            }
        }

        foreach (var sourceFile in sourceFiles)
        {
            try
            {
                // Copy the files
                var destinationFile = PathUtil.ReplacePath(sourceFile, source, destination);

                await CopyFileAsync(sourceFile, destinationFile, true, preserveDate, cancel).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                errorHandler?.Invoke(sourceFile, ex);

                anyError = true;

                if (!continueOnError)
                {
                    // Stop copying as soon as there is an error
                    return false;
                }
            }
        }

        // Folder dates are set last because copying files into a folder changes its last write
        // time.
        foreach (var folder in folders)
        {
            try
            {
                Directory.SetLastWriteTime(folder.Folder, folder.LastWriteTime);
            }
            catch (Exception ex)
            {
                errorHandler?.Invoke(folder.Folder, ex);

                anyError = true;

                if (!continueOnError)
                {
                    // Stop copying as soon as there is an error
                    return false;
                }
            }
        }

        return !anyError;
    }

    /// <summary>
    /// The source opens with ReadWrite sharing, so files open elsewhere can still be read. With
    /// overwrite true, FileMode.Create truncates an existing destination.
    /// </summary>
    private static async Task CopyFileAsync(string sourcePath, string destinationPath, bool overwrite = false, bool preserveDate = true, CancellationToken cancel = default)
    {
        // https://learn.microsoft.com/en-us/dotnet/standard/io/asynchronous-file-i-o
        using (var sourceStream = new FileStream(sourcePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 4096, FileOptions.Asynchronous | FileOptions.SequentialScan))
        using (var destinationStream = new FileStream(destinationPath, overwrite ? FileMode.Create : FileMode.CreateNew, FileAccess.Write, FileShare.None, 4096, FileOptions.Asynchronous | FileOptions.SequentialScan))
        {
            await sourceStream.CopyToAsync(destinationStream, 4096, cancel).ConfigureAwait(false);
        }

        // The date is copied after both streams are closed, so the copy's own writes do not
        // override it.
        if (preserveDate)
        {
            File.SetLastWriteTime(destinationPath, File.GetLastWriteTime(sourcePath));
        }
    }

    /// <summary>
    /// Tests with FileUtil.IsOperationAllowed on a random file name in the folder. Any exception
    /// means false, and the finally block removes the probe file.
    /// </summary>
    public static bool IsWritable(string directory)
    {
        var testFile = Path.Combine(directory, Path.GetRandomFileName());

        try
        {
            return FileUtil.IsOperationAllowed(testFile, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
        }
        catch
        {
            return false;
        }
        finally
        {
            FileUtil.Delete(testFile, null);
        }
    }
}
