using System;
using System.Collections.Generic;
using System.IO;

namespace WineBootloader.Utils;

/// <summary>
/// Holds runtime environment details so they can be written out under fixed keys.
/// </summary>
record struct RuntimeInfo(string BuildId, DateTime BuildDate, string OsVersion, string KernelVersion, string Architecture, string WineVersion, string RuntimeBundleDir, string Cpu, string SessionId)
{
    /// <summary>
    /// These key names appear in both the JSON and the text output, so renaming one changes both
    /// formats.
    /// </summary>
    const string BuildIdKey = "build_id";
    const string BuildDateKey = "build_date";
    const string OsVersionKey = "os_ver";
    const string KernelVersionKey = "kernel_ver";
    const string ArchitectureKey = "arch";
    const string WineVersionKey = "wine_ver";
    const string RuntimeBundleDirKey = "runtime_bundledir";
    const string CpuKey = "cpu";
    const string SessionIdKey = "session_id";

    /// <summary>
    /// Gives the order of the output: both serializers write the fields in this order. BuildDate is
    /// passed as a DateTime, and its formatting is left to the serializer.
    /// </summary>
    private IEnumerable<KeyValuePair<string, object>> Enumerate()
    {
        yield return new KeyValuePair<string, object>(BuildIdKey, BuildId);
        yield return new KeyValuePair<string, object>(BuildDateKey, BuildDate);
        yield return new KeyValuePair<string, object>(OsVersionKey, OsVersion);
        yield return new KeyValuePair<string, object>(KernelVersionKey, KernelVersion);
        yield return new KeyValuePair<string, object>(ArchitectureKey, Architecture);
        yield return new KeyValuePair<string, object>(WineVersionKey, WineVersion);
        yield return new KeyValuePair<string, object>(RuntimeBundleDirKey, RuntimeBundleDir);
        yield return new KeyValuePair<string, object>(CpuKey, Cpu);
        yield return new KeyValuePair<string, object>(SessionIdKey, SessionId);
    }

    /// <summary>
    /// Serializes information to JSON format using special format.
    /// To ensure proper format should be created as inline initializer list.
    /// </summary>
    /// <example>
    /// <code>
    /// RuntimeInfo info = ...;
    /// File.WriteAllText(path, info.SerializeToJson());
    /// </code>
    /// </example>
    public string SerializeToJson() { return JsonUtil.Serialize(Enumerate()); }

    /// <summary>
    /// Serializes information to TEXT file using internal format.
    /// To ensure proper format should be created as inline initializer list.
    /// </summary>
    /// <example>
    /// <code>
    /// RuntimeInfo info = ...;
    /// info.SerializeToText(Console.Out); // writes to standard output
    /// </code>
    /// </example>
    public void SerializeToText(TextWriter writer) { writer.WriteAligned(Enumerate()); }
}
