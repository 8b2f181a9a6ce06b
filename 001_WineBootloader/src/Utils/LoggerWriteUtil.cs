using System;
using System.IO;

namespace WineBootloader.Utils;

/// <summary>
/// Provides unified formatting of log messages.
/// </summary>
static class LoggerWriteUtil
{
    /// <summary>
    /// Format log message in a unified form.
    /// </summary>
    /// <param name="date">Event date and time.</param>
    /// <param name="e">Exception, if any.</param>
    /// <param name="level">Event severity level.</param>
    /// <param name="message">Event message.</param>
    /// <param name="member">Source member name.</param>
    /// <param name="file">Source file name.</param>
    /// <param name="lineNumber">Source line number.</param>
    /// <returns>The output message.</returns>
    public static string Format(DateTime date, Exception e, LogLevel level, string message, string member, string file, int lineNumber)
    {
        // Produces, for example, "[2000-01-02 03:04:05:006 LVL] Foo.cs:12 Bar: text". Only the
        // file name of the source path is kept, and the milliseconds follow a colon.
        return string.Format("[{0:yyyy-MM-dd HH:mm:ss:fff} {1}] {2}:{3} {4}: {5}{6}",
            date, // 0
            level.Format(), // 1
            Path.GetFileName(file), // 2
            lineNumber, // 3
            member, // 4
            message, // 5
            AddException(e) // 6
        );
    }

    /// <summary>
    /// The exception text begins on a new line, so one entry can span several lines.
    /// </summary>
    private static string AddException(Exception e) => e is not null ? $" EXCEPTION:\n{e}" : "";
}
