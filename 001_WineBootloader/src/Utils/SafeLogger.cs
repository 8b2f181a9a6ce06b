using System;

namespace WineBootloader.Utils;

/// <summary>
/// Implements logger which silently ignores all exceptions.
/// </summary>
class SafeLogger : ILogger
{
    private readonly ILogger m_logger;

    /// <summary>
    /// Creates <see cref="SafeLogger"/> if wrapped logger != null, otherwise returns null.
    /// </summary>
    /// <param name="logger">Logger to wrap.</param>
    /// <returns>New logger or null.</returns>
    public static ILogger Wrap(ILogger logger) { return logger != null ? new SafeLogger(logger) : null; }

    private SafeLogger(ILogger logger) { m_logger = logger; }

    /// <summary>
    /// Any exception thrown by the wrapped logger is discarded, so a failing output, for example a
    /// full disk, cannot break the caller or stop other outputs inside a MultiLogger.
    /// </summary>
    public void Write(Exception e, LogLevel level, string message, string member, string file, int lineNumber)
    {
        try
        {
            m_logger.Write(e, level, message, member, file, lineNumber);
        }
        catch (Exception) { }
    }

    /// <summary>
    /// Disposal errors are also swallowed, so closing the log never throws.
    /// </summary>
    public void Dispose()
    {
        try
        {
            m_logger.Dispose();
        }
        catch (Exception) { }
    }
}
