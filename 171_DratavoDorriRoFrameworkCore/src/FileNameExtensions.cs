using System;
using System.IO;
using System.Linq;

namespace Dratavo.DorriRo.Framework.Core
{
    /// <summary>
    /// Checks on file names supplied by clients.
    /// </summary>
    public static class FileNameExtensions
    {
        /// <summary>
        /// A valid name is not blank and holds no control character and no character the file system forbids in names.
        /// </summary>
        public static bool IsValidFilename(this string fileName)
        {
            return !string.IsNullOrWhiteSpace(fileName)
                   && !fileName.Any(char.IsControl)
                   && fileName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }
    }
}
