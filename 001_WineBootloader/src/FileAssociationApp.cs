/*
 * Pairs one found executable with the registry file owner and type pairs that open it.
 */
namespace WineBootloader
{
    internal readonly record struct FileAssociationApp(FileAssociationExe Exe, (string FileOwner, string FileType)[] Exts = null);
}
