/*
 * Command-line helpers for argument joining, a fluent Hidden setter and console key polling.
 * KeyCancellationSource runs KeyEvent's polling loop on its own token, so the first accepted key
 * cancels the source and also stops the listener.
 */
using System;
using System.Collections.Generic;
using System.CommandLine;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace WineBootloader.Utils;

internal static class CliUtil
{
    public static string JoinArgs(params string[] args)
    {
        return JoinArgs(args.AsEnumerable());
    }

    public static string JoinArgs(IEnumerable<string> args)
    {
        // Arguments with a space are wrapped in quotes: run and my app join to run "my app".
        return string.Join(" ", args.Select(s => s.Contains(' ') ? $"\"{s}\"" : s));
    }

    public static Command SetHidden(this Command command, bool hidden = true)
    {
        command.Hidden = hidden;

        return command;
    }

    public static Task KeyEvent(Action<ConsoleKeyInfo> action, CancellationToken cancel = default)
    {
        return Task.Run(async () =>
        {
            while (!cancel.IsCancellationRequested)
            {
                while (!Console.KeyAvailable)
                {
                    // Polls every 100 ms; cancelling the token ends the wait by throwing, which
                    // ends the task.
                    await Task.Delay(100, cancel).ConfigureAwait(false);
                }

                if (Console.KeyAvailable)
                {
                    var key = Console.ReadKey(true);

                    action(key);
                }
            }
        }, cancel);
    }

    public static CancellationTokenSource KeyCancellationSource(Func<ConsoleKeyInfo, bool>? filter = null)
    {
        var cancel = new CancellationTokenSource();

        TaskUtil.Forget(KeyEvent(key =>
        {
            // Without a filter, any key cancels.
            if (filter?.Invoke(key) ?? true)
            {
                cancel.Cancel();
            }
        }, cancel.Token));

        return cancel;
    }
}
