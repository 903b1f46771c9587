namespace Dratavo.DorriRo.Framework.RestApi.IO
{
    using System.IO;

    /// <summary>
    /// <see cref="IFile"/> over <see cref="File"/>.
    /// </summary>
    public class FileWrapper : IFile
    {
        /// <inheritdoc/>
        public byte[] ReadAllBytes(string path)
        {
            return File.ReadAllBytes(path);
        }

        /// <inheritdoc/>
        public void Delete(string path)
        {
            File.Delete(path);
        }
    }
}
