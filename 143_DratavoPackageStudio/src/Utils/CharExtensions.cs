/*
 * Treats forward slash and backslash alike as path separators.
 */
namespace Dratavo.PackageStudio.Utils;

internal static class CharExtensions
{
    public static bool IsSlash(this char c) => c == '/' || c == '\\';
}
