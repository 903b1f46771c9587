namespace Dratavo.DorriRo.Framework.Configuration.DirectoryAccessor
{
    /// <summary>
    /// Mapper to convert config required access storage folder.
    /// </summary>
    public class FileDirectoryAccessorConfig
    {
        public string StorageFolder { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }
    }
}
