/*
 * Defines the log severities, a log output that receives an optional exception, a level, a message
 * and the calling code's location, and extension methods for writing at each level. Each level has
 * two extension overloads, with and without an exception, and both forward to Write, so an ILogger
 * only has to implement that one method. Format turns a level into the three-letter tag written in
 * each log line.
 */
using System;
using System.Runtime.CompilerServices;

namespace WineBootloader.Utils;

/// <summary>
/// Severity of a log entry, ordered from the most to the least detailed.
/// </summary>
enum LogLevel
{
    Verbose,
    Debug,
    Info,
    Warning,
    /// <summary>
    /// Error is the last member; Format maps it, and any undefined value cast to LogLevel, to
    /// "ERR".
    /// </summary>
    Error,
}

/// <summary>
/// An output of log entries.
/// </summary>
interface ILogger : IDisposable
{
    /// <summary>
    /// e is null for entries without an exception; member, file and lineNumber give the call site
    /// and must be passed by hand when Write is called directly.
    /// </summary>
    void Write(Exception e, LogLevel level, string message, string member, string file, int lineNumber);
}

static class LoggerExtensions
{
    /// <summary>
    /// The short name written in each log line, one of those LogBuilder accepts.
    /// </summary>
    public static string Format(this LogLevel level) => level switch
    {
        LogLevel.Verbose => "VRB",
        LogLevel.Debug => "DBG",
        LogLevel.Info => "INF",
        LogLevel.Warning => "WRN",
        _ => "ERR",
    };

    /// <summary>
    /// Caller-info attributes make the compiler fill member, file and lineNumber, so
    /// logger.Verbose("x") records the method, source file and line of that call.
    /// </summary>
    public static void Verbose(this ILogger logger, string message, [CallerMemberName] string member = "", [CallerFilePath] string file = "", [CallerLineNumber] int lineNumber = 0)
        => logger.Write(null, LogLevel.Verbose, message, member, file, lineNumber);

    /// <summary>
    /// An extra string argument after message binds to member and replaces the caller's name.
    /// </summary>
    public static void Verbose(this ILogger logger, Exception e, string message, [CallerMemberName] string member = "", [CallerFilePath] string file = "", [CallerLineNumber] int lineNumber = 0)
        => logger.Write(e, LogLevel.Verbose, message, member, file, lineNumber);

    public static void Debug(this ILogger logger, string message, [CallerMemberName] string member = "", [CallerFilePath] string file = "", [CallerLineNumber] int lineNumber = 0)
        => logger.Write(null, LogLevel.Debug, message, member, file, lineNumber);

    public static void Debug(this ILogger logger, Exception e, string message, [CallerMemberName] string member = "", [CallerFilePath] string file = "", [CallerLineNumber] int lineNumber = 0)
        => logger.Write(e, LogLevel.Debug, message, member, file, lineNumber);

    public static void Info(this ILogger logger, string message, [CallerMemberName] string member = "", [CallerFilePath] string file = "", [CallerLineNumber] int lineNumber = 0)
        => logger.Write(null, LogLevel.Info, message, member, file, lineNumber);

    public static void Info(this ILogger logger, Exception e, string message, [CallerMemberName] string member = "", [CallerFilePath] string file = "", [CallerLineNumber] int lineNumber = 0)
        => logger.Write(e, LogLevel.Info, message, member, file, lineNumber);

    public static void Warning(this ILogger logger, string message, [CallerMemberName] string member = "", [CallerFilePath] string file = "", [CallerLineNumber] int lineNumber = 0)
        => logger.Write(null, LogLevel.Warning, message, member, file, lineNumber);

    public static void Warning(this ILogger logger, Exception e, string message, [CallerMemberName] string member = "", [CallerFilePath] string file = "", [CallerLineNumber] int lineNumber = 0)
        => logger.Write(e, LogLevel.Warning, message, member, file, lineNumber);

    /// <summary>
    /// Passing null as e gives the same entry as the overload below it would with no exception.
    /// </summary>
    public static void Error(this ILogger logger, string message, [CallerMemberName] string member = "", [CallerFilePath] string file = "", [CallerLineNumber] int lineNumber = 0)
        => logger.Write(null, LogLevel.Error, message, member, file, lineNumber);

    public static void Error(this ILogger logger, Exception e, string message, [CallerMemberName] string member = "", [CallerFilePath] string file = "", [CallerLineNumber] int lineNumber = 0)
        => logger.Write(e, LogLevel.Error, message, member, file, lineNumber);
}
