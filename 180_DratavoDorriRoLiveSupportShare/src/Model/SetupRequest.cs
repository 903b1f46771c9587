/*
 * Bundles a socket server wrapper and a user entity so that both can be passed as one argument.
 */
using Dratavo.DorriRo.LiveSupport.Share.Model.Users;
using Dratavo.DorriRo.LiveSupport.Share.Wrappers.Interfaces;

namespace Dratavo.DorriRo.LiveSupport.Share.Model;

public class SetupRequest
{
    public ISocketServerWrapper SocketWrapper { get; set; }

    public CommonUserEntity User { get; set; }
}
