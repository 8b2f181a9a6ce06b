using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace WineBootloader.Utils
{
    internal static class WineUtil
    {
        private const string WineNativeOsDrive = "z:";

        private const string WinePrefixEnv = "WINEPREFIX";
        private const string WineHomeDirEnv = "WINEHOMEDIR";

        private const string RuntimeBundleDirEnv = "PELRIVIA_RUNTIMEBUNDLEDIR";
        private const string RuntimeDirEnv = "PELRIVIA_RUNTIMEDIR";
        private const string RuntimeDataDirEnv = "PELRIVIA_RUNTIMEDATADIR";
        private const string RuntimeToolsDirEnv = "PELRIVIA_RUNTIMETOOLSDIR";
        private const string RuntimeSessionLogDirEnv = "PELRIVIA_RUNTIMESESSIONLOGDIR";
        private const string RuntimeSessionIdEnv = "PELRIVIA_RUNTIMESESSIONID";
        private const string RuntimeBootloaderVerEnv = "PELRIVIA_RUNTIMEBOOTLOADERVER";
        private const string RuntimeWineVerEnv = "PELRIVIA_RUNTIMEWINEVER";
        private const string RuntimeInPlaceEnv = "PELRIVIA_RUNTIME_IN_PLACE";
        private const string RuntimeTelemetryInfoEnv = "PELRIVIA_RUNTIMEINFO";

        /// <summary>
        /// Only these variables are expanded by ExpandEnvironmentVariablesInPath. The session id,
        /// versions and telemetry are not paths, so they are left out.
        /// </summary>
        private static readonly string[] PelriviaPathEnvVariables = new[]
        {
            RuntimeBundleDirEnv,
            RuntimeToolsDirEnv,
            RuntimeDirEnv,
            RuntimeDataDirEnv,
            RuntimeSessionLogDirEnv,
        };

        /// <summary>
        /// These exports exist only when running under Wine. When they are missing, calls throw
        /// EntryPointNotFoundException, which the converters catch to take their fallback paths.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "wine_get_dos_file_name", CharSet = CharSet.Ansi)]
        private static extern IntPtr wine_get_dos_file_name(string nativePath);

        [DllImport("kernel32.dll", EntryPoint = "wine_get_unix_file_name", CharSet = CharSet.Auto)]
        private static extern IntPtr wine_get_unix_file_name(string windowsPath);

        /// <summary>
        /// The static constructor runs before any member is used, so child processes started
        /// through NativeExecAsync always inherit the version variables.
        /// </summary>
        static WineUtil()
        {
            Environment.SetEnvironmentVariable(RuntimeBootloaderVerEnv, WineBootloaderApp.Version.ToString());
            if (OsUtil.GetWineVersion(out var wineVersion))
            {
                Environment.SetEnvironmentVariable(RuntimeWineVerEnv, wineVersion);
            }
        }

        public static void InitTelemetryInfo(string info)
        {
            Environment.SetEnvironmentVariable(RuntimeTelemetryInfoEnv, info, EnvironmentVariableTarget.Process);
        }

        public static string? GetWinePrefixPathNative()
            => Environment.GetEnvironmentVariable(WinePrefixEnv);

        /// <summary>
        /// Strips the NT object prefix so the value can be used as an ordinary Windows path.
        /// </summary>
        public static string? GetUserHomeDir()
            => Environment.GetEnvironmentVariable(WineHomeDirEnv)?.Replace(@"\??\", "");

        public static string? GetUserHomeDirNative()
        {
            var winePath = GetUserHomeDir();
            if (winePath == null)
            {
                return null;
            }
            return ToNativePath(winePath);
        }

        public static string? GetRuntimeBundleDir()
            => Environment.GetEnvironmentVariable(RuntimeBundleDirEnv);

        public static string? GetRuntimeDir()
            => Environment.GetEnvironmentVariable(RuntimeDirEnv);

        public static string? GetRuntimeDataDir()
            => Environment.GetEnvironmentVariable(RuntimeDataDirEnv);

        public static string? GetToolsDir()
            => Environment.GetEnvironmentVariable(RuntimeToolsDirEnv);

        public static string? GetRuntimeSessionLogDir()
            => Environment.GetEnvironmentVariable(RuntimeSessionLogDirEnv);

        public static string? GetRuntimeSessionId()
            => Environment.GetEnvironmentVariable(RuntimeSessionIdEnv);

        /// <summary>
        /// Any non-empty value other than "0" counts as enabled, so "false" also counts as enabled.
        /// </summary>
        public static bool IsRuntimeInPlace()
           => !string.IsNullOrEmpty(Environment.GetEnvironmentVariable(RuntimeInPlaceEnv))
            && !string.Equals(Environment.GetEnvironmentVariable(RuntimeInPlaceEnv), "0");

        /// <summary>
        /// Convert Windows path to Linux native path by calling "wine_get_unix_file_name"
        /// </summary>
        /// <remarks>In case of error in the Wine call, it falls back to WINEPREFIX check.</remarks>
        /// <example>C:\Some.dir\Some File.ext -> /home/user/.wine2/drive_c/Some.dir/Some File.ext</example>
        public static string ToNativePath(string windowsPath)
        {
            try
            {
                windowsPath = Path.GetFullPath(windowsPath); // resolve relative path and environment variables
                var result = wine_get_unix_file_name(windowsPath);
                // A zero pointer means Wine could not map the path. The code then falls through to
                // the dosdevices fallback at the end.
                if (result.ToInt64() != 0)
                {
                    // The returned string is Unix-native, so it is read as ANSI, unlike
                    // wine_get_dos_file_name.
                    return Marshal.PtrToStringAnsi(result)!;
                }
                Log.Logger.Error($"wine_get_unix_file_name failed for {windowsPath}");
            }
            catch (EntryPointNotFoundException ex)
            {
                Log.Logger.Debug($"{ex.TypeName}: wine_get_unix_file_name not found, using fallback codepath for {windowsPath}.");
                windowsPath = Path.GetFullPath(windowsPath); // resolve relative path and environment variables
                // The z: drive maps to the Unix root, so "z:\tmp\a" becomes "/tmp/a".
                if (windowsPath.StartsWith(WineNativeOsDrive, StringComparison.OrdinalIgnoreCase))
                { // first remove the "z:", then replace "\" with "/"
                    return windowsPath.Substring(2).Replace(@"\", "/");
                }
            }
            catch
            {
                // In all other cases assume that Wine is turned off (no UNIX exists).
                return windowsPath;
            }
            // Resulting path does not need to exist in the file system! The full Windows path is
            // appended, since combining it would drop the folders before it.
            return (Path.Combine(GetWinePrefixPathNative() ?? "", "dosdevices") + @"\" + windowsPath).Replace(@"\", "/");
        }

        /// <summary>
        /// Convert Linux native path to Windows path by calling "wine_get_dos_file_name"
        /// </summary>
        /// <remarks>In case of error in the Wine call, it falls back to "z:" root (not "c:" as expected).</remarks>
        /// <example>/home/user/.wine2/drive_c/Some.dir/Some File.ext -> C:\Some.dir\Some File.ext</example>
        public static string FromNativePath(string nativePath)
        {
            try
            {
                if (nativePath.Length <= 0)
                {
                    return nativePath;
                }
                if (nativePath[0] == '~') // Expand tilde to the user home directory.
                {
                    // Tilde is not understood by Wine, so it is replaced by the home directory
                    // first. For example, "~/x" becomes home + "/x".
                    nativePath = GetUserHomeDir() + nativePath.Substring(1); // GetUserHomeDir() is non-native Windows path, no '~'
                }
                var result = wine_get_dos_file_name(nativePath);
                if (result.ToInt64() != 0)
                {
                    // wine_get_dos_file_name returns a wide string, so it is read with
                    // PtrToStringUni.
                    return Marshal.PtrToStringUni(result)!;
                }
                Log.Logger.Error($"wine_get_dos_file_name failed for {nativePath}");
            }
            catch (EntryPointNotFoundException ex)
            {
                Log.Logger.Debug($"{ex.TypeName}: wine_get_dos_file_name not found, using fallback codepath for {nativePath}.");
                // Replace path directly with z: drive (Wine's encoding of root). The drive is put in
                // front rather than combined, since an absolute path would drop it.
                try
                {
                    return Path.GetFullPath(WineNativeOsDrive + nativePath).Replace("/", @"\");
                } catch { }
            }
            catch { }
            return nativePath; // Return original native path as a fallback.
        }

        /// <summary>
        /// Translate native path to Windows path.
        /// Also supports Windows paths with forward slashes "/",
        /// or environment variables.
        /// </summary>
        /// <param name="filePath">A native file path that gets translated, only if the Windows counter-part exist in the file system.
        /// If filePath does not exist in the filesystem, then it returns the same path as given.</param>
        public static string TranslateFilePath(string filePath)
        {  // Backwards compatible: It is a Windows path if it contains "\" character
            // Inputs with no slash at all, such as bare file names, are returned unchanged.
            if (filePath.IndexOf('\\') >= 0) return filePath;
            if (filePath.IndexOf('/') < 0) return filePath;
            var translated = FromNativePath(filePath);
            // The converted path is used only if the file exists on the Windows side. Otherwise
            // the input is returned as given.
            return File.Exists(translated) ? translated : filePath;
        }

        /// <summary>
        /// Indicator that the "winexec.exe" executable has been called.
        /// </summary>
        public static bool NativeExecCalled { get; private set; }

        /// <summary>
        /// Execute raw native Linux/Wine command in the Linux environment.
        /// 
        /// The output results are returned and NOT written to standard output.
        /// </summary>
        /// <param name="command">Native Linux command to execute.</param>
        /// <param name="cancel"></param>
        /// <returns>Output and exit code.</returns>
        /// <exception cref="WineUpdaterException">Cannot find some Wine related files.</exception>
        /// <exception cref="Exception">Other kind of problem such as failure to run a process.</exception>
        public static async Task<CommandResult> NativeExecAsync(string command, bool userOutput = true, CancellationToken cancel = default)
        {
            NativeExecCalled = true;
            Log.Logger.Debug($"Exec: {command}");

            // Find "winexec.exe".
            string toolsDirectory = GetToolsDir() ?? throw new WineUpdaterException("Tools directory not available");
            var winexec = Path.Combine(toolsDirectory, "winexec.exe");

            // Paths are native /tmp paths, because winexec writes them from the Linux side. The
            // exit file appears only when the command ends, and that signals completion.
            var outputFilePath = GetRandomTempFile();
            var exitFilePath = GetRandomTempFile();
            // This side opens them by their Windows paths.
            var outputFile = FromNativePath(outputFilePath);
            var exitFile = FromNativePath(exitFilePath);

            try
            {
                // winexec uses double quotes as circumference of the command, inner quotes needs to be escaped.
                command = command.Replace("\"", "\\\"");

                // The output file is created up front so it can be opened for reading before
                // winexec writes to it.
                File.Create(outputFile).Dispose();

                using var runner = Process.Start(winexec, outputFilePath + " " + exitFilePath + " " + command);
                Log.Logger.Debug($"Exec: {winexec} \"{outputFilePath} {exitFilePath} {command}\"");

                // FileShare.ReadWrite allows reading while winexec is still appending.
                using var outputStream = new FileStream(outputFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                using var outputReader = new StreamReader(outputStream);

                // Real-time output on console if User needs it.
                if (userOutput)
                {
                    while (true)
                    { // Read completed output first
                        string newOutput = await outputReader.ReadToEndAsync().ConfigureAwait(false);
                        if (string.IsNullOrEmpty(newOutput))
                        {
                            // ReadToEndAsync returned empty, check for eof in batch file
                            var ended = File.Exists(exitFile);
                            // Existence of the exit file is checked before the delay, and the
                            // output is read once more after it. This catches output flushed just
                            // before exit and keeps it from being dropped.
                            await Task.Delay(50, cancel).ConfigureAwait(false);
                            newOutput = await outputReader.ReadToEndAsync().ConfigureAwait(false);
                            if (ended && string.IsNullOrEmpty(newOutput))
                                break; // exit when there are no more output
                        }
                        Console.Write(newOutput);
                    }
                }
                else
                {   // Since this is not for user, wait until the batch file ends
                    // With no user output, this loop only polls for exit. It has no timeout and
                    // ends only through cancellation.
                    while (!File.Exists(exitFile))
                    {
                        await Task.Delay(50, cancel).ConfigureAwait(false);
                    }
                }

                var output = File.ReadAllText(outputFile).Trim('\n', '\r', ' ');
                if (!string.IsNullOrEmpty(output))
                {
                    Log.Logger.Debug($"Output: {output}");
                }
                Log.Logger.Debug($"Exit Code: {File.ReadAllText(exitFile).Trim('\n', '\r', ' ')}");
                // TryParse instead of Parse, in case a wine crash occurred and output is not intended.
                if (int.TryParse(File.ReadAllText(exitFile), out int exitCode))
                {
                    return new CommandResult(exitCode, output);
                }
                // int.MinValue marks an exit file whose contents could not be parsed.
                return new CommandResult(int.MinValue, output);
            }
            finally
            {
                FileUtil.Delete(outputFile);
                FileUtil.Delete(exitFile);
            }
        }

        public static async Task<IReadOnlyList<CommandResult>> NativeBatchExecAsync(IReadOnlyList<string> commands, CancellationToken cancel)
        {
            var sb = new StringBuilder();
            foreach (var command in commands)
            {
                sb.Append(command);
                // Each command is followed by markers. "%RESULT%<code>" carries the exit status,
                // and "%BATCH%" separates one command's output from the next.
                sb.Append(";"); // trick: allows for one line per command
                sb.Append(@"echo ""%RESULT%$?""; echo %BATCH%;");
            }

            var result = await NativeExecAsync(sb.ToString(), false, cancel).ConfigureAwait(false);
            
            var results = new List<CommandResult>(commands.Count);
            // Splitting on %BATCH% gives one part per command, plus a trailing remainder.
            var parts = result.Output.Split(new[] { "%BATCH%" }, StringSplitOptions.None);
            for (int i = 0; i < commands.Count; i++)
            {
                // Commands with no matching part, which happens when the batch ended early, get
                // exit code -1 and empty output.
                if (i >= parts.Length)
                {
                    results.Add(new CommandResult(-1, ""));
                    continue;
                }
                var resultParts = parts[i].Split(new[] { "%RESULT%" }, StringSplitOptions.None);
                // Once a part lacks exactly one %RESULT% marker, the parsing is no longer aligned,
                // so this command and every remaining command are marked -1.
                if (resultParts.Length != 2)
                {
                    var left = commands.Count - results.Count;
                    results.AddRange(new int[left].Select(_ => new CommandResult(-1, "")));
                    break;
                }
                // An exit code that cannot be parsed is reported as 0, not as a failure.
                results.Add(new CommandResult(int.TryParse(resultParts[1], out var exitCode) ? exitCode : 0, resultParts[0].Trim()));
            }
            return results;
        }

        private static string GetRandomTempFile()
        {
            string fileOSPath;
            do
            {
                fileOSPath = $"/tmp/{Random.Next()}.tmp";
            } while (File.Exists(FromNativePath(fileOSPath)));
            return fileOSPath;
        }

        private static readonly Random Random = new Random();

        public record struct CommandResult(int ExitCode, string Output);

        /// <summary>
        /// Expand environment variables in a path such as %PELRIVIA_RUNTIMEDATADIR%.
        /// Only variables defined by Wine Bootloader is expanded.
        /// 
        /// Caution! %USERPROFILE% is NOT expanded.
        /// </summary>
        /// <param name="rawPath">Path possibly containing environment variables.</param>
        /// <returns>Path with environment variables expanded.</returns>
        /// <example>%PELRIVIA_RUNTIMEDATADIR%\Scripts\Something.exe -> /mnt/data/Scripts/Something.exe</example>
        public static string ExpandEnvironmentVariablesInPath(string rawPath)
        {
            // Environment variables are quite simple, except USERPROFILE is not supported.
            // <https://docs.microsoft.com/en-us/windows/win32/procthread/environment-variables>

            var path = rawPath;
            foreach (var envvar in PelriviaPathEnvVariables)
            {
                if (path.Contains(envvar))
                {
                    var value = Environment.GetEnvironmentVariable(envvar);
                    if (value != null)
                    {
                        // The trailing backslash is trimmed so "%X%\a" does not yield a doubled
                        // separator. Variables that are unset are left as literal text.
                        path = path.Replace("%" + envvar + "%", value.TrimEnd('\\'));
                    }
                }
            }
            return path;
        }
    }
}
