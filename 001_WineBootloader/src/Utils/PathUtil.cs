/*
 * Rebases paths by swapping a leading directory prefix and makes sure folder paths end with a
 * directory separator.
 */
using System;
using System.IO;
using System.Linq;

namespace WineBootloader.Utils
{
    static class PathUtil
    {
        public static readonly char[] AllSeparatorChars = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };

        /// <summary>
        /// Adding separators to both paths keeps "C:\ab" from matching "C:\a". For example,
        /// "C:\a\b", old "C:\a", new "D:\x" gives "D:\x\b\" and, after trimming, "D:\x\b". The
        /// replace is case-sensitive and hits every occurrence.
        /// </summary>
        public static string ReplacePath(string oldSubPath, string oldPath, string newPath)
        {
            return EnsureEndsWithSeparator(oldSubPath).Replace(EnsureEndsWithSeparator(oldPath), EnsureEndsWithSeparator(newPath)).TrimEnd(Path.DirectorySeparatorChar);
        }

        public static string EnsureEndsWithSeparator(string folderPath)
        {
            char folderPathLastChar = folderPath.LastOrDefault();
            if(folderPathLastChar == Path.DirectorySeparatorChar || folderPathLastChar == Path.AltDirectorySeparatorChar)
            {
                return folderPath;
            }

            return folderPath + Path.DirectorySeparatorChar;
        }
    }
}
