/*
 * Runs the stored action on the first Dispose only; the atomic swap to null makes repeated or
 * concurrent calls do nothing.
 */
using System;
using System.Threading;

namespace WineBootloader.Utils;

public class ActionOnDispose : IDisposable
{
    private Action? m_action;

    public ActionOnDispose(Action action)
    {
        m_action = action;
    }

    public void Dispose()
    {
        Interlocked.Exchange(ref m_action, null)?.Invoke();
    }
}
