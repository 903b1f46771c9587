/*
 * Transport protocols by position: Udp 0, the default, Tcp 1, SecureTcp 2.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.SystemConfiguration
{
    public enum NetworkProtocol
    {
        Udp = 0,
        Tcp,
        SecureTcp
    }
}
