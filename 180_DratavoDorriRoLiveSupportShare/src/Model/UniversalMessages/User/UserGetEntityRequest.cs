/*
 * Message body that carries one user Guid.
 */
using System;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.User;

public class UserGetEntityRequest : MellerexMessage
{
    public Guid UserId { get; set; }
}
