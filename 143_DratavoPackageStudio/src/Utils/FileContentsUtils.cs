using System;
using System.IO;

namespace Dratavo.PackageStudio.Utils;

public static class FileContentsUtils
{
    /// <summary>
    /// Creates a shorthand method to read from a file.
    /// </summary>
    /// <param name="filePath">The file path</param>
    /// <returns>Returns a code block that can read from the file.</returns>
    /// <exception cref="ArgumentException">If <paramref name="filePath"/> is empty string or whitespace only.</exception>
    public static Action<Action<Stream>> FromFile(string filePath)
    {
        if (string.IsNullOrWhiteSpace(filePath))
        {
            throw new ArgumentException(nameof(filePath));
        }

        return action =>
        {
            using var fileStream = File.OpenRead(filePath);
            action(fileStream);
        };
    }
}
