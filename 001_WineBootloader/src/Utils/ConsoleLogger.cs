/*
 * Writes each log entry as one formatted line to standard output, coloring the line by severity
 * and restoring the previous foreground color afterwards.
 */
using System;
using System.IO;

namespace WineBootloader.Utils
{
    /// <summary>
    /// Implements <see cref="System.Console"/> logger.
    /// </summary>
    class ConsoleLogger : ILogger
    {
        public void Write(Exception e, LogLevel level, string message, string member, string file, int lineNumber)
        {
            TextWriter console = Console.Out;
            // Locking the shared Console.Out writer keeps the color change, the written line and
            // the color restore together for any callers that lock the same object.
            lock (console)
            {
                ConsoleColor oldColor = Console.ForegroundColor;
                // Any level not listed falls back to gray.
                Console.ForegroundColor = level switch
                {
                    LogLevel.Verbose => ConsoleColor.DarkBlue,
                    LogLevel.Debug => ConsoleColor.Gray,
                    LogLevel.Info => ConsoleColor.Cyan,
                    LogLevel.Warning => ConsoleColor.Yellow,
                    LogLevel.Error => ConsoleColor.Red,
                    _ => ConsoleColor.Gray,
                };
                console.WriteLine(LoggerWriteUtil.Format(DateTime.Now, e, level, message, member, file, lineNumber));
                Console.ForegroundColor = oldColor;
            }
        }

        public void Dispose() { /* Do nothing */ }
    }
}
