/*
 * Turns a process's exit into an awaitable task that returns its exit code and can be cancelled.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace WineBootloader.Utils
{
    static class ProcessUtil
    {
        public static async Task<int> WaitForExitAsync(this Process process, CancellationToken cancellationToken = default)
        {
            // Asynchronous continuations keep the awaiting code from running on the thread that
            // raises the Exited event.
            var tcs = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);

            try
            {
                process.EnableRaisingEvents = true; // Will throw if process is already exited
            }
            catch(InvalidOperationException) when(process.HasExited)
            {
                // The process was already exited, OK
            }

            // Cancelling only ends the wait with a cancellation exception; the process itself
            // keeps running.
            using var reg = cancellationToken.Register(() => tcs.TrySetCanceled());

            process.Exited += OnExited;

            try
            {
                // Checking after subscribing catches a process that exited before the handler was
                // attached.
                if(process.HasExited)
                {
                    tcs.TrySetResult(process.ExitCode);
                }

                return await tcs.Task.ConfigureAwait(false);
            }
            finally
            {
                process.Exited -= OnExited;
            }

            void OnExited(object sender, EventArgs e)
            {
                tcs.TrySetResult(process.ExitCode);
            }
        }
    }
}
