/*
 * Deletes files with failures passed to an optional callback instead of thrown, and tests whether
 * a file can be opened with a given mode, access and sharing by actually opening and closing it.
 */
using System;
using System.IO;

namespace WineBootloader.Utils
{
  internal static class FileUtil
  {
    public static bool Delete(string file, Action<string, Exception> errorHandler = null)
    {
      return Delete(new FileInfo(file), errorHandler);
    }

    public static bool Delete(this FileInfo file, Action<string, Exception> errorHandler = null)
    {
      // A file that does not exist counts as deleted.
      if (!file.Exists)
        return true;
      try
      {
        file.Delete();
        return true;
      }
      catch (Exception ex)
      {
        // The handler receives the full path and the exception; without a handler the failure
        // shows only as false.
        errorHandler?.Invoke(file.FullName, ex);
        return false;
      }
    }

    public static bool IsOperationAllowed(
      string filename,
      FileMode mode,
      FileAccess access,
      FileShare share)
    {
      try
      {
        // Any exception, including file not found, yields false.
        using (File.Open(filename, mode, access, share))
          return true;
      }
      catch
      {
        return false;
      }
    }

    public static bool IsReadable(string filename)
    {
      return IsOperationAllowed(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
    }

    public static bool IsWritable(string filename)
    {
      // FileShare.None fails if any other handle to the file is open.
      return IsOperationAllowed(filename, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
    }
  }
}
