/*
 * Message body that returns a nullable user Guid, which is null when it is not set.
 */
using System;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.User;

public class UserGetIdResponse : MellerexMessage
{
    public Guid? UserId { get; set; }
}
