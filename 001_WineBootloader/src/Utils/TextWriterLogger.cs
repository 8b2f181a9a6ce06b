/*
 * Writes each log entry as one formatted line to a supplied text writer, and disposes that writer
 * when disposed itself.
 */
using System;
using System.IO;

namespace WineBootloader.Utils;

/// <summary>
/// Implements <see cref="TextWriter"/> logger.
/// </summary>
class TextWriterLogger : ILogger
{
    private TextWriter m_out;

    public TextWriterLogger(TextWriter writer) { m_out = writer; }

    public void Write(Exception e, LogLevel level, string message, string member, string file, int lineNumber)
    {
        // Locking on the writer keeps concurrently written lines whole.
        lock(m_out) // thread safe
        {
            m_out.WriteLine(LoggerWriteUtil.Format(DateTime.Now, e, level, message, member, file, lineNumber));
        }
    }

    public void Dispose() { m_out.Dispose(); }
}
