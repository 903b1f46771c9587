/*
 * Returned by Register, holding a ServerVersion and a ServerName.
 */
namespace Dratavo.MobiControl.Integration.DorriRo.RPC.Model
{
    public class RegisterResponse
    {
        public string ServerVersion { get; set; }
        public string ServerName { get; set; }
    }
}
