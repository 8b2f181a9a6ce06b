using System;
using System.Windows.Forms;

namespace WineBootloader.Utils;

internal static class InvokeUtil
{
    /// <summary>
    /// Returns a delegate that runs the action on the control's thread: with true, once after
    /// the delay however many calls come within it; with false, at once.
    /// </summary>
    public static Action<bool> Throttle(Control control, Action action, TimeSpan delay)
    {
        // A Windows Forms timer ticks on the thread that created it, the control's thread.
        var timer = new Timer { Interval = Math.Max(1, (int)delay.TotalMilliseconds) };
        timer.Tick += (_, _) =>
        {
            timer.Stop();
            action();
        };
        control.Disposed += (_, _) => timer.Dispose();

        void Fire(bool throttle)
        {
            if (control.IsDisposed)
                return;

            if (!throttle)
            {
                timer.Stop();
                action();
            }
            else if (!timer.Enabled)
            {
                timer.Start();
            }
        }

        return throttle =>
        {
            if (control.InvokeRequired)
                control.BeginInvoke(new Action<bool>(Fire), throttle);
            else
                Fire(throttle);
        };
    }
}
