namespace WineBootloader.Utils;

/// <summary>
/// The host the bootloader runs on, natively or under Wine.
/// </summary>
enum OsType
{
    Unknown,
    WindowsNative,
    LinuxNative,
    MacNative,
    LinuxWine,
    MacWine,
}
