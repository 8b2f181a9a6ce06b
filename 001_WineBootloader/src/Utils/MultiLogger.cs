using System;
using System.Linq;

namespace WineBootloader.Utils;

/// <summary>
/// Implements logger which passes all data to a different loggers.
/// </summary>
class MultiLogger : ILogger
{
    private readonly ILogger[] m_loggers;

    /// <summary>
    /// Creates multi-logger from collection of loggers, by excluding nulls and silent loggers.
    /// </summary>
    /// <param name="loggers">Loggers to excluding nulls and silent loggers.</param>
    /// <returns>A new logger.</returns>
    public static ILogger Create(params ILogger[] loggers)
    {
        // Removes nulls and silent loggers; one remaining logger is returned as is, without a
        // wrapper.
        var actual = loggers.Where(logger => logger != null).Where(logger => logger is not SilentLogger).OfType<ILogger>().ToArray();
        return actual.Length switch
        {
            0 => new SilentLogger(),
            1 => actual[0],
            _ => new MultiLogger(actual),
        };
    }

    private MultiLogger(ILogger[] loggers) { m_loggers = loggers; }
    
    public void Write(Exception e, LogLevel level, string message, string member, string file, int lineNumber)
    {
        // Writes to outputs in order. An exception from one output skips the outputs after it
        // unless each output is wrapped in SafeLogger.
        foreach (var logger in m_loggers)
            logger.Write(e, level, message, member, file, lineNumber);
    }

    public void Dispose()
    {
        foreach (var logger in m_loggers)
            logger.Dispose();
    }
}
