using System.IO;
using System.Runtime.CompilerServices;

namespace WineNativeExec;


/// <summary>
/// File utilities.
/// </summary>
static class FileUtil {

    /// <summary>
    /// Attempts to delete a file.
    /// </summary>
    /// <remarks>
    /// If a file doesn't exist, it's already considered to be deleted.
    /// </remarks>
    /// <param name="file">
    /// The file to delete.
    /// </param>
    /// <param name="errorHandler">
    /// Action to perform when a file is not deleted due to an exception.
    /// </param>
    /// <returns>
    /// <see langword="true"/> if the file didn't exist or it was successfully deleted;
    /// otherwise <see langword="false"/>.
    /// </returns>
    public static bool Delete(string file, Action<string, Exception>? errorHandler = null) {
        return Delete(new FileInfo(file), errorHandler);
    }

    /// <summary>
    /// Attempts to delete a file.
    /// </summary>
    /// <remarks>
    /// If a file doesn't exist, it's already considered to be deleted.
    /// </remarks>
    /// <param name="file">
    /// The file to delete.
    /// </param>
    /// <param name="errorHandler">
    /// Action to perform when a file is not deleted due to an exception.
    /// </param>
    /// <returns>
    /// <see langword="true"/> if the file was deleted entirely (or there was no need to delete the file);
    /// otherwise <see langword="false"/>.
    /// </returns>
    public static bool Delete(this FileInfo file, Action<string, Exception>? errorHandler = null) {
        // A missing file counts as deleted, so deleting twice still returns true.
        if(!file.Exists)
            return true;
        try {
            file.Delete();
            return true;
        }
        catch(Exception ex) {
            // The handler receives the full path and the exception; without a handler the failure
            // only shows in the return value.
            errorHandler?.Invoke(file.FullName, ex);
            return false;
        }
    }

    /// <summary>
    /// Checks whether a file can be accessed with the given parameters (the file is opened and closed again).
    /// </summary>
    /// <returns><see langword="true"/> if the operation is allowed.</returns>
    public static bool IsOperationAllowed(string filename, FileMode mode, FileAccess access, FileShare share) {
        try {
            // The stream is opened only to test access and is closed at once; the result can
            // change as soon as it returns.
            using var _ = File.Open(filename, mode, access, share);
            return true;
        }
        catch { }
        return false;
    }

    /// <summary>
    /// Checks whether a file can be read.
    /// </summary>
    /// <returns><see langword="true"/> if the file can be read.</returns>
    public static bool IsReadable(string filename) => IsOperationAllowed(filename, FileMode.Open, FileAccess.Read, FileShare.Read);

    /// <summary>
    /// Checks whether a file can be written.
    /// </summary>
    /// <returns><see langword="true"/> if the file can be written.</returns>
    public static bool IsWritable(string filename) => IsOperationAllowed(filename, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
}
