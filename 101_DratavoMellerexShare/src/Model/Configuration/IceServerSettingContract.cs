/*
 * ICE server settings: URLs, user name, credential and the credential's type.
 */
using System.Collections.Generic;

namespace Dratavo.Mellerex.Share.Model.Configuration
{
    public class IceServerSettingContract
    {
        public List<string> Urls { get; set; }
        public string UserName { get; set; }
        public string Credential { get; set; }
        public IceCredentialType CredentialType { get; set; }

        public IceServerSettingContract()
        {
        }

        /// <summary>
        /// Always sets the password credential type.
        /// </summary>
        public IceServerSettingContract(List<string> urls, string username, string passwd)
        {
            Urls = urls;
            UserName = username;
            Credential = passwd;
            CredentialType = IceCredentialType.password;
        }
    }

    /// <summary>
    /// password is the zero value, so the parameterless constructor also leaves CredentialType as
    /// password.
    /// </summary>
    public enum IceCredentialType
    {
        password,
        token
    }
}
