/*
 * Describes one ICE server entry sent to clients: its URLs and its credentials.
 */
using System.Collections.Generic;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;

public class IceServerSettingContract
{
    public List<string> Urls { get; set; }
    public string UserName { get; set; }
    public string Credential { get; set; }
    public IceCredentialType CredentialType { get; set; }

    public IceServerSettingContract()
    { }

    /// <summary>
    /// Always sets the credential type to password, and stores the given list by reference without
    /// copying it.
    /// </summary>
    public IceServerSettingContract(List<string> urls, string username, string passwd)
    {
        Urls = urls;
        UserName = username;
        Credential = passwd;
        CredentialType = IceCredentialType.password;
    }
}
