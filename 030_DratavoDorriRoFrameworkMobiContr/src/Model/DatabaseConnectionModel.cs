using Dratavo.DorriRo.Framework.Core;

namespace Dratavo.DorriRo.Framework.MobiControl.Model
{
    /// <summary>
    /// Where a MobiControl database is reached and how to sign in to it (user name and password
    /// are used in ServerAuthentication mode only), with the access URL and identity setting of
    /// the connection being set up.
    /// </summary>
    public class DatabaseConnectionModel
    {
        public string AccessUrl { get; set; }

        public bool EnableTorreRel { get; set; }

        public string ServerName { get; set; }

        public string DatabaseName { get; set; }

        public ServerAuthenticationMode AuthenticationMode { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }
    }
}
