namespace Dratavo.DorriRo.Framework.RestApi.IO
{
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// <see cref="IDirectory"/> over <see cref="Directory"/>.
    /// </summary>
    public class DirectoryWrapper : IDirectory
    {
        /// <inheritdoc/>
        public IEnumerable<string> EnumerateFiles(string path)
        {
            return Directory.EnumerateFiles(path);
        }
    }
}
