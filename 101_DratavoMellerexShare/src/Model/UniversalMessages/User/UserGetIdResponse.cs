/*
 * Returns the looked-up user id, which is nullable so that no match can be expressed.
 */
using System;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.User
{
    public class UserGetIdResponse : MellerexMessage
    {
        public Guid? UserId { get; set; }
    }
}
