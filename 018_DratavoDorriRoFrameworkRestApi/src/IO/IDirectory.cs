namespace Dratavo.DorriRo.Framework.RestApi.IO
{
    using System.Collections.Generic;

    /// <summary>
    /// Directory.
    /// </summary>
    public interface IDirectory
    {
        /// <summary>
        /// Enumerates file names that contained in the specified path.
        /// </summary>
        /// <param name="path">Path which is wanted to be enumerated.</param>
        /// <returns>File names.</returns>
        IEnumerable<string> EnumerateFiles(string path);
    }
}
