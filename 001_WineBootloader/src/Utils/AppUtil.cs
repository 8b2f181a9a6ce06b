/*
 * Reports the entry assembly's version, falling back to 1.0 when unavailable.
 */
using System;
using System.Reflection;

namespace WineBootloader.Utils;

internal static class AppUtil
{
    public static Version GetVersion()
    {
        return Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(1, 0);
    }
}
