/*
 * Identifies an app by id, description, full executable path and bare file name.
 */
using WineBootloader.Utils;

namespace WineBootloader
{
    internal readonly record struct FileAssociationExe(string AppId, string Description, string FullPath, string NameWithoutExt);
}
