using System;

namespace WineBootloader.Utils
{
    /// <summary>
    /// Implements logger which ignores messages with severity lesser than specified.
    /// </summary>
    class LoggerMinLevel : ILogger
    {
        private readonly ILogger m_logger;
        private LogLevel m_minLevel;

        /// <summary>
        /// Creates <see cref="LoggerMinLevel"/> if wrapped logger != null, otherwise returns null.
        /// </summary>
        /// <param name="logger">Logger to wrap.</param>
        /// <param name="minLevel">Minimum log level that will be passed to <paramref name="logger"/>.</param>
        /// <returns>New logger or null.</returns>
        public static ILogger Wrap(ILogger logger, LogLevel minLevel) { return logger != null ? new LoggerMinLevel(logger, minLevel) : default; }

        /// <summary>
        /// Private: Wrap is the only way to create one, and it returns null for a null logger.
        /// </summary>
        private LoggerMinLevel(ILogger logger, LogLevel minLevel)
        {
            m_logger = logger;
            m_minLevel = minLevel;
        }

        public void Write(Exception e, LogLevel level, string message, string member, string file, int lineNumber)
        {
            // Relies on LogLevel values being ordered by severity: anything below the minimum is
            // dropped.
            if (level < m_minLevel)
                return;

            m_logger.Write(e, level, message, member, file, lineNumber);
        }

        /// <summary>
        /// Owns the wrapped logger, so disposing this filter disposes it too.
        /// </summary>
        public void Dispose() { m_logger.Dispose(); }
    }
}
