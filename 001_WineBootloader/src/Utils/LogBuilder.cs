using System;
using System.IO;
using System.Linq;

namespace WineBootloader.Utils;

/// <summary>
/// Facilitates creates a compound logger with several outputs.
/// </summary>
class LogBuilder
{
    private LogLevel? m_consoleMinLevel;
    private StreamWriter m_fileWriter;

    /// <summary>
    /// Adds logger which outputs to <see cref="System.Console"/>.
    /// </summary>
    /// <param name="minLevel">Min possible tracing level (lower consumes more resrouces,
    ///                        but can give additional diagnostic info in the future).</param>
    /// <returns>A reference to this instance after the operation has completed.</returns>
    public LogBuilder Console(string minLevel)
    {
        // Matching ignores case. Null disables console output entirely, while an unknown name
        // falls back to Debug instead of failing.
        m_consoleMinLevel = minLevel?.ToLowerInvariant() switch
        {
            null => default(LogLevel?),
            "vrb" or "verbose" or "max" => LogLevel.Verbose,
            "dbg" or "debug" => LogLevel.Debug,
            "inf" or "info" or "information" => LogLevel.Info,
            "wrn" or "warning" => LogLevel.Warning,
            "err" or "error" or "min" => LogLevel.Error,
            _ => LogLevel.Debug,
        };
        return this;
    }

    /// <summary>
    /// Adds logger which outputs to file in session log directory.
    /// </summary>
    /// <param name="sessionLogDir">Session log directory.</param>
    /// <returns>A reference to this instance after the operation has completed.</returns>
    public LogBuilder File(string sessionLogDir)
    {
        // A missing directory skips file logging without any error.
        if (!string.IsNullOrEmpty(sessionLogDir) && Directory.Exists(sessionLogDir))
        {
            string filePath = Path.Combine(sessionLogDir, "bootloader.log");
            // Never overwrites or appends to an earlier log: it appends "~" until the name is
            // free, for example bootloader.log~~.
            while (System.IO.File.Exists(filePath))
                filePath += "~";
            // FileShare.Read lets other processes read the log while it is being written.
            FileStream file = new FileStream(filePath, FileMode.Append, FileAccess.Write, FileShare.Read);
            m_fileWriter = new StreamWriter(file);
            // AutoFlush keeps every entry on disk, so nothing is lost if the process ends
            // abruptly.
            m_fileWriter.AutoFlush = true;
        }
        return this;
    }

    /// <summary>
    /// Builds a logger from provided loggers.
    /// </summary>
    /// <returns>>A logger with provided outputs.</returns>
    /// <caution>Do not change output loggers after calling this method!</caution>
    public ILogger Build()
    {
        // Each output is wrapped separately, so a failure in one does not stop the other; a
        // disabled output is null and MultiLogger drops it.
        var loggers = new[] {
            SafeLogger.Wrap(CreateConsoleLogger()),
            SafeLogger.Wrap(CreateFileLogger()),
        };
        return MultiLogger.Create(loggers);
    }

    private ILogger CreateConsoleLogger()
    {
        return m_consoleMinLevel.HasValue
        ? LoggerMinLevel.Wrap(new ConsoleLogger(), m_consoleMinLevel.Value)
        : default;
    }

    private ILogger CreateFileLogger()
    {
        return m_fileWriter is not null
        ? new TextWriterLogger(m_fileWriter)
        : default;
    }
}
