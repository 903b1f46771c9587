using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Dratavo.PackageStudio.Model;

/// <summary>
/// Extension methods for <see cref="PackageFileTypes"/> enum.
/// </summary>
public static class PackageFileTypeExtensions
{
    /// <summary>
    /// Pre and Post script name dictionary.
    /// </summary>
    public static IReadOnlyDictionary<PackageFileTypes, string> PrePostScriptNames { get; } =
        new Dictionary<PackageFileTypes, string>
        {
            [PackageFileTypes.PostInstallScript] = "posti",
            [PackageFileTypes.PostUninstallScript] = "postu",
            [PackageFileTypes.PreInstallScript] = "prei",
            [PackageFileTypes.PreUninstallScript] = "preu"
        };

    /// <summary>
    /// Non-extension types.
    /// </summary>
    public static IReadOnlyList<PackageFileTypes> NonExtensionTypes { get; } =
        new[]
        {
            PackageFileTypes.Other,
            PackageFileTypes.Package,
            PackageFileTypes.PreInstallScript,
            PackageFileTypes.MainScript,
            PackageFileTypes.PostInstallScript,
            PackageFileTypes.PreUninstallScript,
            PackageFileTypes.UninstallScript,
            PackageFileTypes.PostUninstallScript
        };
    /// <summary>
    /// Reverse of PrePostScriptNames, used to map a bare file name such as "prei" back to its
    /// script type. It is built from the public dictionary at type initialization, so the two stay
    /// in step; duplicate script names there would make ToDictionary throw.
    /// </summary>
    private static readonly Dictionary<string, PackageFileTypes> _prepostScriptTypes =
        PrePostScriptNames.ToDictionary(
            kvp => kvp.Value,
            kvp => kvp.Key);

    
    /// <summary>
    /// Checks if the provided <see cref="PackageFileTypes"/> is a pre- or post-script.
    /// </summary>
    /// <param name="value">The <see cref="PackageFileTypes"/> value to check.</param>
    /// <returns>True if the value is a pre- or post-script; otherwise, false.</returns>
    public static bool IsPrePostScript(this PackageFileTypes value) => PrePostScriptNames.ContainsKey(value);
    
    /// <summary>
    /// Gets the script name associated with the given <see cref="PackageFileTypes"/>.
    /// </summary>
    /// <param name="value">The <see cref="PackageFileTypes"/> value.</param>
    /// <returns>The script name.</returns>
    /// <exception cref="KeyNotFoundException">The value is not a pre- or post-script.</exception>
    public static string GetScriptName(this PackageFileTypes value) => PrePostScriptNames[value];

    /// <summary>
    /// Determines whether the specified <see cref="PackageFileTypes"/> value is a non-extension type.
    /// </summary>
    /// <param name="value">The file type to check.</param>
    /// <returns><c>true</c> if the value is a non-extension type; otherwise, <c>false</c>.</returns>
    public static bool IsNonExtensionType(this PackageFileTypes value) => NonExtensionTypes.Contains(value);

    /// <summary>
    /// Gets the file type based on the file path, using the provided extension mappings.
    /// </summary>
    /// <param name="source">The extension mappings.</param>
    /// <param name="filePath">The file path to check.</param>
    /// <returns>The corresponding <see cref="PackageFileTypes"/> value, or <see cref="PackageFileTypes.Other"/> if not found.</returns>
    public static PackageFileTypes GetFileType(this IEnumerable<PackageFileTypes> source, string filePath)
    {
        // Path.GetExtension returns an empty string when there is no extension, so "readme" gives
        // "" and yields Other below.
        string extension = Path.GetExtension(filePath).TrimStart('.');

        if (string.IsNullOrEmpty(extension))
            return PackageFileTypes.Other;

        // Builds the map from lower-cased enum names and matches extensions without regard to
        // case, so "CMD" on disk matches "cmd". Types in
        // NonExtensionTypes are left out because their names are not file extensions. The map is
        // rebuilt on every call.
        var extMap = source
            .Where(type => !type.IsNonExtensionType())
            .ToDictionary(k => Enum.GetName(typeof(PackageFileTypes), k)!.ToLowerInvariant(), v => v, StringComparer.OrdinalIgnoreCase);
         
        // An extension not present in the given source, for example "txt" when no such type is
        // passed in, falls back to Other.
        if (!extMap.TryGetValue(extension, out var fileType))
            return PackageFileTypes.Other;
        
        // A .cmd file counts as a pre or post script only when its name without extension is
        // exactly one of the script names; any other .cmd name stays Cmd.
        if (fileType == PackageFileTypes.Cmd)
        {
            // The lookup is case-sensitive, so "PREI.cmd" stays Cmd.
            var fileName= Path.GetFileNameWithoutExtension(filePath);
            /*
             *   prei.cmd == PackageFileTypes.PreInstallScript
             *   preu.cmd == PackageFileTypes.PreUninstallScript
             *   posti.cmd == PackageFileTypes.PostInstallScript
             *   postu.cmd == PackageFileTypes.PostUninstallScript
             */
            if (_prepostScriptTypes.TryGetValue(fileName, out var prepostScriptType))
                fileType = prepostScriptType;
        }
        // Returns the extension type, or the script type that replaced Cmd.
        return fileType;
    }
}
