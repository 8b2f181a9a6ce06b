using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace WineNativeExec;

class WineNativeExec {

    const string RuntimeToolsDirEnv = "PELRIVIA_RUNTIMETOOLSDIR";
    const string WinePrefixEnv = "WINEPREFIX";
    const string WineHomeDirEnv = "WINEHOMEDIR";
    const string WineNativeOsDrive = "z:";

    [DllImport("kernel32.dll", CharSet = CharSet.Ansi, EntryPoint = "wine_get_dos_file_name")]
    static extern IntPtr wine_get_dos_file_name(string nativePath);

    [DllImport("kernel32.dll", CharSet = CharSet.Auto, EntryPoint = "wine_get_unix_file_name")]
    static extern IntPtr wine_get_unix_file_name(string windowsPath);

    /// <summary>
    /// Returns <c>true</c> if <see cref="NativeExecAsync"/> has been called at least once.
    /// </summary>
    public static bool NativeExecCalled { get; private set; }

    /// <summary>
    /// Path of the folder containing the <c>PELRIVIA_RUNTIMETOOLSDIR</c> tools
    /// </summary>
    public static string? GetToolsDir() => Environment.GetEnvironmentVariable(RuntimeToolsDirEnv);

    /// <summary>
    /// Current user home directory
    /// </summary>
    public static string? GetUserHomeDir() => Environment.GetEnvironmentVariable(WineHomeDirEnv)?.Replace(@"\??\", "");

    /// <summary>
    /// Path of the <c>WINEPREFIX</c> directory, in native format.
    /// </summary>
    public static string? GetWinePrefixPathNative() => Environment.GetEnvironmentVariable(WinePrefixEnv);

    static string PrepareCommand(string[] args) {
        StringBuilder cmd = new StringBuilder();
        // Only the program path is converted to native form; the remaining arguments are passed as
        // given and modified in place in the caller's array.
        args[0] = ToNativePath(args[0]);
        foreach(var arg in args) {
            var trimmedArg = arg.Trim();
            if(trimmedArg.Contains(" "))
                cmd.Append("\"" + trimmedArg + "\" ");
            else
                cmd.Append(trimmedArg + " ");
        }
        // Every quote, including the ones just added around arguments with spaces, is escaped with
        // a backslash; an argument containing quotes ends up with them escaped too.
        cmd = cmd.Replace("\"", @"\""");
        return cmd.ToString();
    }

    public record struct CommandResult(int ExitCode, string Output);

    /// <summary>
    /// Runs a program from the Windows namespace.
    /// </summary>
    /// <returns>
    /// Exit code and output of the process.
    /// </returns>
    public static async Task<CommandResult> NativeExecAsync(string[] args, CancellationToken cancel = default) {
        NativeExecCalled = true;
        if(args.Length < 1)
            return new(-1, "WineNativeExec called with no arguments");
        string runnerPath = Path.Combine(GetToolsDir() ?? throw new DirectoryNotFoundException("Tools directory not available"), "winexec.exe");
        string outputFilePath = GetRandomTempFile();
        string exitFilePath = GetRandomTempFile();
        // The runner gets the native temp paths; this side opens them by their Windows paths.
        string outputFile = FromNativePath(outputFilePath);
        string exitFile = FromNativePath(exitFilePath);
        try {
            var cmd = PrepareCommand(args);
            // The output file must exist before it is opened for reading below;
            // FileShare.ReadWrite there lets the runner keep writing to it.
            File.Create(outputFile).Dispose();
            // The runner receives the two temp paths in native form, followed by the prepared
            // command line.
            using var runner = Process.Start(runnerPath, outputFilePath + " " + exitFilePath + " " + cmd);
            using FileStream outputStream = new(outputFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            using StreamReader outputReader = new(outputStream);
            // Polls the shared file until the exit file exists and one more read after a short
            // wait returns nothing, so output written just before exit is not lost.
            while(true) {
                var newOutput = await outputReader.ReadToEndAsync().ConfigureAwait(false);
                if(string.IsNullOrEmpty(newOutput)) {
                    // Existence is sampled before the delay, so any output written during the
                    // delay is still read before stopping.
                    var ended = File.Exists(exitFile);
                    await Task.Delay(50, cancel).ConfigureAwait(false);
                    newOutput = await outputReader.ReadToEndAsync().ConfigureAwait(false);
                    if(ended && string.IsNullOrEmpty(newOutput))
                        break;
                }
                Console.Write(newOutput);
            }
            // The file is read again in full for the returned output; the streamed copy only went
            // to the console.
            var output = File.ReadAllText(outputFile).Trim('\n', '\r', ' ');
            // An unreadable or non-numeric exit file yields Int32.MinValue rather than an
            // exception.
            if(int.TryParse(File.ReadAllText(exitFile), out var exitCode))
                return new(exitCode, output);
            else
                return new(Int32.MinValue, output);
        }
        finally {
            FileUtil.Delete(outputFile);
            FileUtil.Delete(exitFile);
        }
    }

    static readonly RandomNumberGenerator Random = RandomNumberGenerator.Create();

    static string GetRandomTempFile() {
        string tempFilePath;
        var bytes = new byte[16];
        do {
            // This only returns random paths and does not create anything;
            // the process's stuff is handled by it exclusively.
            Random.GetBytes(bytes);
            // 16 random bytes give a 32-character hex name; the loop retries only while that name
            // already exists.
            tempFilePath = $"/tmp/{BitConverter.ToString(bytes).Replace("-", "")}.tmp";
        } while(File.Exists(FromNativePath(tempFilePath)));
        return tempFilePath;
    }

    /// <summary>
    /// Converts a native path to a Windows path.
    /// </summary>
    /// <param name="nativePath">
    /// The path to convert.
    /// </param>
    /// <returns>
    /// The converted path, if any; otherwise unchanged value.
    /// </returns>
    public static string FromNativePath(string nativePath) {
        try {
            if(nativePath.Length <= 0)
                return nativePath;
            // A leading tilde is expanded with the home directory taken from the environment.
            if(nativePath[0] == '~')
                nativePath = GetUserHomeDir() + nativePath.Substring(1);
            var ptr = wine_get_dos_file_name(nativePath);
            // A null pointer means no conversion; the input is then returned unchanged.
            if(ptr.ToInt64() != 0)
                return Marshal.PtrToStringUni(ptr)!;
        }
        catch(EntryPointNotFoundException) {
            try {
                // Without the conversion export, the path is resolved under the drive that maps
                // the native root, with slashes turned into backslashes. The drive is put in front
                // rather than combined, since an absolute path would drop it.
                return Path.GetFullPath(WineNativeOsDrive + nativePath).Replace("/", "\\");
            }
            catch {
            }
        }
        catch {
        }
        return nativePath;
    }

    /// <summary>
    /// Converts a Windows path to a native path.
    /// </summary>
    /// <param name="windowsPath">
    /// The path to convert.
    /// </param>
    /// <returns>
    /// The converted path, if any; otherwise unchanged value.
    /// </returns>
    public static string ToNativePath(string windowsPath) {
        try {
            // The path is made absolute first, so relative paths resolve against the current
            // directory before conversion.
            windowsPath = Path.GetFullPath(windowsPath);
            var ptr = wine_get_unix_file_name(windowsPath);
            if(ptr.ToInt64() != 0)
                return Marshal.PtrToStringAnsi(ptr)!;
        }
        catch(EntryPointNotFoundException) {
            windowsPath = Path.GetFullPath(windowsPath);
            // Only paths on the native-root drive can be mapped without the export, by dropping
            // the drive letter.
            if(windowsPath.StartsWith(WineNativeOsDrive, StringComparison.OrdinalIgnoreCase))
                return windowsPath.Substring(2).Replace("\\", "/");
        }
        catch {
            return windowsPath;
        }
        // Other drives fall back to a path under the prefix's dosdevices directory; a missing
        // prefix gives a relative path. The full Windows path is appended, since combining it
        // would drop the folders before it.
        return (Path.Combine(GetWinePrefixPathNative() ?? "", "dosdevices") + "\\" + windowsPath).Replace("\\", "/");
    }
}
