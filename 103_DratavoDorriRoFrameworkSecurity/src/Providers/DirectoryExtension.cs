using System;
using System.IO;

namespace Dratavo.DorriRo.Framework.Security.Providers
{
    /// <summary>
    /// Directory helpers.
    /// </summary>
    public static class DirectoryExtension
    {
        /// <summary>
        /// Creates the directory and its parents. Returns false instead of throwing when it cannot
        /// be created.
        /// </summary>
        public static bool TryCreateDirectory(string path, out DirectoryInfo directory)
        {
            try
            {
                directory = Directory.CreateDirectory(path);
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                directory = null;
                return false;
            }
        }
    }
}
