namespace Dratavo.DorriRo.Framework.RestApi.IO
{
    /// <summary>
    /// File.
    /// </summary>
    public interface IFile
    {
        ///<summary>
        /// Read all bytes of file and returns an byte array.
        ///</summary>
        ///<param name="path">Path to file.</param>
        byte[] ReadAllBytes(string path);

        /// <summary>
        /// Deletes the file.
        /// </summary>
        /// <param name="path">Path to file.</param>
        void Delete(string path);
    }
}
