using System;

namespace WineBootloader.Utils;

/// <summary>
/// Implements logger which do nothing.
/// </summary>
class SilentLogger : ILogger
{
    /// <summary>
    /// Null object: MultiLogger.Create drops instances of this type, and Log uses it as the off
    /// state.
    /// </summary>
    public void Write(Exception e, LogLevel level, string message, string member, string file, int lineNumber) { }

    public void Dispose() { }
}
