namespace Dratavo.DorriRo.Utility.Admin.Framework.Models;

/// <summary>Folder attachments are stored in, with the optional credentials to reach it.</summary>
public class StorageFolderDetailsModel
{
    public string StorageFolder { get; set; }
    public bool CredentialsEnabled { get; set; }
    public string UserName { get; set; }
    public string Password { get; set; }
}
