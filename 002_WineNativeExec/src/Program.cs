/*
 * Runs the arguments through WineNativeExec.NativeExecAsync and exits with the code it reports.
 */
global using global::System;

using System.Threading.Tasks;

namespace WineNativeExec;

internal class Program {

    static async Task<int> Main(string[] args) {
        var result = await WineNativeExec.NativeExecAsync(args);
        // This is -1 with no arguments, or Int32.MinValue when the exit file holds no integer.
        return result.ExitCode;
    }
}
