/*
 * Carries a ServerId and ServerVersion into Register.
 */
namespace Dratavo.MobiControl.Integration.DorriRo.RPC.Model
{
    public class RegisterRequest
    {
        public string ServerId { get; set; }
        public string ServerVersion { get; set; }
    }
}
