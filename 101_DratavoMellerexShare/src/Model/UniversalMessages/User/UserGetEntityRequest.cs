/*
 * Request naming one user by Guid so that user's entity can be fetched.
 */
using Dratavo.Mellerex.Share.Model.UniversalMessages;
using System;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.User
{
    public class UserGetEntityRequest : MellerexMessage
    {
        public Guid UserId { get; set; }
    }
}
