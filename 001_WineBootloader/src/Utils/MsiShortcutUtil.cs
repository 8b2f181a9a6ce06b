using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace WineBootloader.Utils
{
    /// <summary>
    /// Provides utilities for extracting path from shortcut file.
    /// </summary>
    static class MsiShortcutUtil
    {
        /// <summary>
        /// Buffer capacities passed to the Windows Installer calls; output longer than these does
        /// not fit the buffer.
        /// </summary>
        private const int MaxFeatureLength   = 100;
        private const int MaxGuidLength      = 50;
        private const int MaxPathLength      = 1024;

        /// <summary>
        /// Examines the given Windows Installer shortcut and returns its product, feature and component.
        /// </summary>
        /// <param name="targetFile">Use the full path of the shortcut to query.</param>
        /// <param name="productCode">On return, contains either the Windows Installer ProductCode
        ///                           of the product or an empty string.</param>
        /// <param name="featureId">On return, contains the name of the feature corresponding
        ///                         to the shortcut, or an empty string.</param>
        /// <param name="componentCode">On return, contains the component code of the Component
        ///                             with the target of the shortcut as KeyPath, or an empty
        ///                             string.</param>
        /// <returns>On success, returns ERROR_SUCCESS. On error, returns non-zero.</returns>
        /// <remarks>
        /// Function signature:
        ///     https://docs.microsoft.com/en-us/windows/desktop/api/msiquery/nf-msiquery-msigetshortcuttargeta
        /// </remarks>
        [DllImport("msi.dll", SetLastError = false, CharSet = CharSet.Unicode)]
        static extern uint MsiGetShortcutTarget(string targetFile, [Out] StringBuilder productCode, [Out] StringBuilder featureId, [Out] StringBuilder componentCode);

        /// <summary>
        /// Returns the full component path given the component GUID and the product code.
        /// </summary>
        /// <param name="productCode">The product code of the product.</param>
        /// <param name="componentCode">The component code for which to return the path.</param>
        /// <param name="componentPath">A pointer to the buffer that receives the full path
        ///                             of the component.</param>
        /// <param name="componentPathBufferSize">On input, contains the number of characters in
        ///                                       componentPath.</param>
        /// <returns>The installed state of the component.</returns>
        /// <remarks>
        /// Function signature:
        ///     https://docs.microsoft.com/en-us/windows/desktop/api/msi/nf-msi-msigetcomponentpatha
        /// </remarks>
        [DllImport("msi.dll", EntryPoint = "MsiGetComponentPath", SetLastError = false, CharSet = CharSet.Unicode)]
        static extern uint MsiGetComponentPath(string productCode, string componentCode, [Out] StringBuilder componentPath, ref uint componentPathBufferSize);

        /// <summary>
        /// Extracts path of shortcut from file content using regular expression and sanitizing file content.
        /// </summary>
        /// <param name="content">Content of the shortcut file.</param>
        /// <returns>Extracted shortcut path. Empty string if no shortucts found.</returns>
        public static string ParseRawText(string content)
        {
            // I'm not sure how to match binary data ending with \0 without removing control characters
            string sanitized = new string(content.Where(c => !char.IsControl(c)).ToArray());
            // Verbose output logs the content after control characters are stripped, not the raw
            // file bytes.
            Log.Logger.Verbose($"Raw content: {sanitized}");
            // Content made only of control characters, or empty content, yields no path.
            if (string.IsNullOrEmpty(sanitized))
            {
                return string.Empty;
            }
            // The lazy quantifier stops at the first ".exe" or ".pdf", so for "C:\App\run.exe.bak"
            // the match is "C:\App\run.exe".
            Match match = ShortcutPathRegex.Match(sanitized);
            // Logs "Regex match: True -> C:\x.exe" on success and "Regex match: False " otherwise.
            Log.Logger.Verbose($"Regex match: {match.Success} {(match.Success ? "-> " + match.Value : string.Empty)}");
            if (match.Success)
            {
                return match.Value;
            }
            return string.Empty;
        }

        /// <summary>
        /// Gets the component path of a shortcut.
        /// </summary>
        /// <param name="file">Shortcut file.</param>
        /// <returns>The response string if it is a shortcut otherwise an empty string.</returns>
        public static string ParseShortcut(string file)
        {
            // The product and component codes share the GUID buffer size; the feature name gets
            // its own, larger limit.
            StringBuilder productCode = new StringBuilder(MaxGuidLength);
            StringBuilder featureId = new StringBuilder(MaxFeatureLength);
            StringBuilder componentCode = new StringBuilder(MaxGuidLength);

            // A non-zero result means the file is not a Windows Installer shortcut or could not be
            // read; callers get an empty string in that case.
            uint returnCode = MsiGetShortcutTarget(file, productCode, featureId, componentCode);

            // Return an empty string if it is not a shortcut
            if (returnCode != 0)
            {
                Log.Logger.Debug($"Failed: {returnCode}");
                return string.Empty;
            }

            // The component path lookup takes its buffer size in characters, passed by reference.
            StringBuilder componentPath = new StringBuilder(MaxPathLength);
            uint pathLength = (uint)componentPath.Capacity;
            // The return value, the installed state of the component, is not checked, so an
            // uninstalled or missing component gives whatever the buffer holds, which may be
            // empty.
            MsiGetComponentPath(productCode.ToString(), componentCode.ToString(), componentPath, ref pathLength);
            return componentPath.ToString();
        }

        /// <summary>
        /// Regular expression for extracting path form shortcut.
        /// </summary>
        private static readonly Regex ShortcutPathRegex = new Regex(@"[a-zA-Z]:\\[0-9a-zA-Z-_\\.() ]*?\.(exe|pdf)");
    }
}
