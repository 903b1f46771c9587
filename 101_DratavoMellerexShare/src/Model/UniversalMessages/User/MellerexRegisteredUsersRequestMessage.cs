/*
 * Request body listing the user ids whose registered user entities are wanted.
 */
using Dratavo.Mellerex.Share.Model.UniversalMessages;
using System;
using System.Collections.Generic;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.User
{
    public class MellerexRegisteredUsersRequestMessage : MellerexMessage
    {
        public IEnumerable<Guid> Ids { get; set; }
    }
}
