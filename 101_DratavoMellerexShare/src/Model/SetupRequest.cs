/*
 * Groups a socket server wrapper and a user entity in one object.
 */
using Dratavo.Mellerex.Share.Model.Users;
using Dratavo.Mellerex.Share.Wrappers.Interfaces;

namespace Dratavo.Mellerex.Share.Model;

public class SetupRequest
{
    public ISocketServerWrapper SocketWrapper { get; set; }

    public CommonUserEntity User { get; set; }
}
