namespace Dratavo.DorriRo.Tunnel.Service.Models
{
    /// <summary>
    /// The user name and password a terminal session logs on to the device with.
    /// </summary>
    public class CredentialsModel
    {
        public string UserName { get; set; }

        public string Password { get; set; }
    }
}
