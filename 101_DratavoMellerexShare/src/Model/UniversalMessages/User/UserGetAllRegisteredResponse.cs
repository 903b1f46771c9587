/*
 * Returns registered users as bare Guid ids rather than full user entities.
 */
using Dratavo.Mellerex.Share.Model.Users;
using System;
using System.Collections.Generic;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.User
{
    public class UserGetAllRegisteredResponse : MellerexMessage
    {
        public IEnumerable<Guid> Users { get; set; }
    }
}
