/*
 * Links a user Guid to a connection id and a reference Guid.
 */
using System;

namespace Dratavo.DorriRo.Framework.Security.Models.AccessControl
{
    public class UserReferenceEntity
    {
        public Guid UserId { get; set; }
        public int ConnectionId { get; set; }
        public Guid McReferenceId { get; set; }
    }
}
