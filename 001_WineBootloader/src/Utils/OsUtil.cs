/*
 * Works out which operating system the program runs on and gathers version and hardware details
 * about it. Wine is detected by calling the `wine_get_version` export of ntdll, which only
 * succeeds under Wine. Under Wine, host files visible through the mapped drives tell a Mac host
 * from a Linux host. The resulting `OsType` picks how `RuntimeInfo` is filled. For Wine, host
 * shell commands are chosen per host type, run together in one batch, and their outputs are
 * written into the record through per-command setters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace WineBootloader.Utils
{
    static class OsUtil
    {
        /// <summary>
        /// Printing a single dash gives hosts without a specific command a placeholder value
        /// instead of a failed command.
        /// </summary>
        const string DefaultNotApplicableCommand = "echo -";
        const string Unknown = "Unknown";
        [DllImport("ntdll.dll", EntryPoint = "wine_get_version", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern string GetWineVersion();

        /// <summary>
        /// Wine is checked before the native platform tests because a Wine process presents itself
        /// as Windows.
        /// </summary>
        public static OsType DetermineOs()
        {
            if(IsWine())
            {
                // Reversing the drive list tests later drive letters first, so a host root mapped
                // to a high letter is found before lower ones. On each drive the Mac check runs
                // before the Linux check.
                foreach(var drive in Directory.GetLogicalDrives().Reverse())
                {
                    if(IsMacWine(drive))
                    {
                        return OsType.MacWine;
                    }
                    else if(IsLinuxWine(drive))
                    {
                        return OsType.LinuxWine;
                    }
                }

                // Under Wine with no drive showing either host's marker file, the host stays
                // unknown.
                return OsType.Unknown;
            }
            else
            {
                if(RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    return OsType.WindowsNative;
                }
                else if(RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    return OsType.LinuxNative;
                }
                else if(RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    return OsType.MacNative;
                }
                else
                {
                    return OsType.Unknown;
                }
            }
        }

        /// <summary>
        /// The host's `/proc/sys/kernel/ostype` text must start with "Linux", ignoring case.
        /// </summary>
        private static bool IsLinuxWine(string drive)
        {
            var kernelVersionFile = Path.Combine(drive, "proc", "sys", "kernel", "ostype");
            if(!File.Exists(kernelVersionFile))
            {
                return false;
            }

            return File.ReadAllText(kernelVersionFile).StartsWith("Linux", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The mere presence of the Mac system version file is enough to count as a Mac host.
        /// </summary>
        private static bool IsMacWine(string drive)
        {
            var systemVersionFile = Path.Combine(drive, "System", "Library", "CoreServices", "SystemVersion.plist");
            if(!File.Exists(systemVersionFile))
            {
                return false;
            }

            return true;
        }

        public static bool IsWine()
        {
            return GetWineVersion(out _);
        }

        /// <summary>
        /// Any exception from the native call, such as a missing entry point outside Wine, gives
        /// false and a null version.
        /// </summary>
        public static bool GetWineVersion(out string versionInfo)
        {
            try
            {
                versionInfo = GetWineVersion();
                return true;
            }
            catch
            {
                versionInfo = null;
                return false;
            }
        }

        /// <summary>
        /// Only the two Wine types run host commands. Every other type, native Linux and Mac
        /// included, gets the Windows-style record from the .NET environment.
        /// </summary>
        public static async Task<RuntimeInfo> GetRuntimeInfoAsync(this OsType osType, CancellationToken cancel = default)
        {
            return osType switch
            {
                OsType.LinuxWine or OsType.MacWine => await GetWineRuntimeInfoAsync(osType, cancel).ConfigureAwait(false),
                _ => GetWindowsRuntimeInfo()
            };
        }

        /// <summary>
        /// `BuildDate` is the current local time, and fields with no source here hold "N/A" or "-".
        /// </summary>
        private static RuntimeInfo GetWindowsRuntimeInfo()
        {
            return new RuntimeInfo(
                KernelVersion: "N/A",
                BuildDate: DateTime.Now,
                BuildId: Environment.OSVersion.Platform.ToString(),
                OsVersion: Environment.OSVersion.Version.ToString(),
                Architecture: Environment.Is64BitOperatingSystem ? "x86-64" : "x86-32",
                WineVersion: "N/A",
                Cpu: "N/A",
                RuntimeBundleDir: "-",
                SessionId: "N/A"
            );
        }

        /// <summary>
        /// The Wine version is read directly without the try/catch wrapper, so this expects to run
        /// under Wine. Build date and id stay at their defaults when the updater cannot supply
        /// them.
        /// </summary>
        public static async Task<RuntimeInfo> GetWineRuntimeInfoAsync(this OsType osType, CancellationToken cancel = default)
        {
            var runtimeInfo = new RuntimeInfo
            {
                WineVersion = GetWineVersion(),
                RuntimeBundleDir = WineUtil.GetRuntimeBundleDir() ?? Unknown,
                SessionId = WineUtil.GetRuntimeSessionId() ?? Unknown
            };

            if (WineUpdater.GetBuildDate(out var buildDate))
            {
                runtimeInfo.BuildDate = buildDate;
            }

            if (WineUpdater.GetBuildId(out var buildId))
            {
                runtimeInfo.BuildId = buildId;
            }

            // All four commands go to the host in one batch. Each paired setter stores its
            // command's output into the shared record once the batch returns.
            await NativeMultiExecAsync(new (string, Action<string>)[]
            {
                ("uname -r", (string output) => runtimeInfo.KernelVersion = output),
                (GetOsVersionCommand(osType), (string output) => runtimeInfo.OsVersion = output),
                (GetArchitectureCommand(osType), (string output) => runtimeInfo.Architecture = output),
                (GetCpuCommand(osType), (string output) => runtimeInfo.Cpu = ParseCpuCommand(output))
            }, cancel).ConfigureAwait(false);

            return runtimeInfo;
        }

        private static string GetCpuCommand(this OsType osType)
        {
            return osType switch
            {
                OsType.LinuxWine => "cat /proc/cpuinfo | grep \"model name\"",
                OsType.MacWine => "sysctl -a | grep machdep.cpu.brand_string",
                _ => DefaultNotApplicableCommand
            };
        }

        /// <summary>
        /// Only the first line counts, and it must hold exactly one colon. For example, "model name
        /// : Some CPU 3.0GHz" splits into two tokens and yields "Some CPU 3.0GHz". A name
        /// containing a second colon yields "Unknown".
        /// </summary>
        static string ParseCpuCommand(string output)
        {
            var lines = output.Split('\n');
            if (lines.Length == 0)
            {
                return Unknown;
            }

            var lineTokens = lines[0].Split(':');
            if (lineTokens.Length != 2)
            {
                return Unknown;
            }

            return lineTokens[1].Trim();
        }

        private static string GetOsVersionCommand(this OsType osType)
        {
            return osType switch
            {
                OsType.LinuxWine => "grep PRETTY_NAME /etc/os-release | cut -d '\"' -f2",
                OsType.MacWine => "sw_vers -productVersion",
                _ => DefaultNotApplicableCommand
            };
        }

        private static string GetArchitectureCommand(this OsType osType)
        {
            return osType switch
            {
                OsType.LinuxWine => "uname -m",

                // This command is a hack to detect whether the host Mac CPU is ARM or Intel.
                // This will work as long as Mac ARM is the only supported platform for Wine, and the host OS is 64bits.
                OsType.MacWine => "[ \"$(sysctl -n sysctl.proc_translated 2>/dev/null)\" = \"1\" ] && echo \"ARM64\" || echo \"x86-64\"",
                _ => DefaultNotApplicableCommand
            };
        }

        /// <summary>
        /// Results are matched to commands by position, so the batch must return them in the order
        /// the commands were sent.
        /// </summary>
        private static async Task NativeMultiExecAsync(IReadOnlyList<(string Command, Action<string> SetOutput)> commands, CancellationToken cancel)
        {
            var results = await WineUtil.NativeBatchExecAsync(commands.Select(c => c.Command).ToArray(), cancel).ConfigureAwait(false);
            for (var i = 0; i < results.Count; ++i)
            {
                var action = commands[i].SetOutput;
                action(results[i].Output);
            }
        }
    }
}
