using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Forms;
namespace WineBootloader.Utils
{
    internal static class TaskUtil
    {
        /// <summary>Ignore non-critical errors in a fire and forget task.</summary>
        public static void Forget(this Task task, LogLevel level = LogLevel.Warning, ILogger? log = null, [CallerMemberName] string member = "", [CallerFilePath] string file = "", [CallerLineNumber] int lineNumber = 0)
        {
            // The continuation runs only when the task faulted, because completed and canceled
            // tasks are filtered out. Reading t.Exception marks the fault as observed, so it is
            // not rethrown later as an unobserved task exception.
            task.ContinueWith(t =>
            {
                // Flatten unwraps nested AggregateExceptions, so the first real inner exception is
                // the one that gets logged.
                var ex = t.Exception?.Flatten();
                if (ex?.InnerException != null)
                {
                    (log ?? Log.Logger).Write(ex.InnerException, level, "Task.Forget caught exception", member, file, lineNumber);
                }
            }, TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously);
        }

        /// <summary>Ignore non-critical errors in a fire and forget task.</summary>
        public static void Forget(this Task task, Action<Exception?> onException)
        {
            // This uses the same filters as the logging overload, so the handler sees only faults
            // and never cancellations.
            task.ContinueWith(t =>
            {
                var ex = t.Exception?.Flatten();
                if (ex?.InnerException != null)
                {
                    // Exceptions thrown by the handler are swallowed, because nothing observes
                    // this continuation and a throw here would be lost or unobserved.
                    try
                    {
                        onException(ex.InnerException);
                    }
                    catch { }
                }
            }, TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously);
        }

        /// <summary>
        /// Unwrap makes a task that finishes when the inner task finishes, so faults from the inner
        /// task are also caught here, not just faults from the outer one.
        /// </summary>
        public static void Forget(this Task<Task> task, LogLevel level, ILogger? log = null)
            => task.Unwrap().Forget(level, log);

        public static void Forget(this Task<Task> task)
            => task.Unwrap().Forget(LogLevel.Warning);
    }
    /// <summary>A control delegate that invokes events, throttling the calls so they are not executed back to back, but spaced in time.</summary>
    /// <remarks>The delegate is automatically called on the GUI thread.</remarks>
    public class ThrottledEvent
    {
        public Action? Event;
        private readonly Action<bool> m_throttled;
        public ThrottledEvent(Control control, TimeSpan delay)
        {
            // The lambda reads Event at call time, so handlers assigned after construction still
            // fire.
            m_throttled = InvokeUtil.Throttle(control, () =>
            {
                this.Event?.Invoke();
            }, delay);
        }
        /// <summary>
        /// The flag is passed straight to InvokeUtil.Throttle's delegate.
        /// </summary>
        public void Fire(bool throttle = true)
            => m_throttled(throttle);
    }
}
