using System.Threading;

namespace WineBootloader.Utils
{
    /// <summary>
    /// An utility for logging.
    /// </summary>
    /// <remarks>
    /// Provides <c>static</c> logging implementation. Not thread safe. Should be used only
    /// from a single thread.
    /// </remarks>
    static class Log
    {
        /// <summary>
        /// Gets an instance of logger.
        /// </summary>
        public static ILogger Logger => s_logger;

        /// <summary>
        /// Initializes the logging system with output provider.
        /// </summary>
        /// <param name="logger">The logger to use as output provider.</param>
        public static void Initialize(ILogger logger) { Set(logger); }

        /// <summary>
        /// Uninitializes logging system (makes it do nothing).
        /// </summary>
        public static void Close() { Set(new SilentLogger()); }

        /// <summary>
        /// Swaps in the new logger before disposing the old one, so a call made during disposal
        /// never reaches a disposed logger; the previous instance is always disposed here.
        /// </summary>
        private static void Set(ILogger newLogger) { Interlocked.Exchange(ref s_logger, newLogger).Dispose(); }

        /// <summary>
        /// Starts silent so logging calls made before Initialize are discarded instead of failing
        /// on null.
        /// </summary>
        private static ILogger s_logger = new SilentLogger();
    }
}
