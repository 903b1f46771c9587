namespace Dratavo.DorriRo.Framework.Core
{
    using System;
    using System.IO;

    /// <summary>
    /// Provides extension methods for object of type <see cref="Path"/>.
    /// </summary>
    public static class PathExtensions
    {
        /// <summary>
        /// Few characters are still not handled by <see cref="Path.GetInvalidFileNameChars"/> which were causing the issues,
        /// so repaired the problem
        /// </summary>
        private static readonly char[] FilteredCharsByPath = ":][,".ToCharArray();

        /// <summary>
        /// Few characters are still not handled by <see cref="Path.GetInvalidFileNameChars"/> which were causing the issues,
        /// so repaired the problem
        /// </summary>
        private static readonly char[] FilteredCharsByFileSystem = @"/*?""\;@|<>#".ToCharArray();

        /// <summary>
        /// Sanitizes the name of the file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns> A sanitized file name </returns>
        public static string SanitizedFileName(this string fileName)
        {
            if (fileName == null)
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            // Splitting on each banned character and joining with an empty string removes those
            // characters without replacing them, e.g. "a:b?c" gives "abc".
            var sanitizedName = string.Join(string.Empty, fileName.Split(Path.GetInvalidFileNameChars()));
            // The second and third passes remove characters that platform lists may let through.
            sanitizedName = string.Join(string.Empty, sanitizedName.Split(FilteredCharsByPath));
            sanitizedName = string.Join(string.Empty, sanitizedName.Split(FilteredCharsByFileSystem));

            return sanitizedName;
        }
    }
}
