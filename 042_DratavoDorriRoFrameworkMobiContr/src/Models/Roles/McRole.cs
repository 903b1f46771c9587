/*
 * Role record whose ExternalIdentifier picks between ExternalId and Sid.
 */
using System;

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models.Roles;

public class McRole
{
    public int Id { get; set; }

    public string Name { get; set; }

    public Guid ReferenceId { get; set; }

    public int ConnectionId { get; set; }

    public string UserGroupKind { get; set; }

    public string ExternalId { get; set; }

    public string Sid { get; set; }

    public string DomainName { get; set; }

    public string ExternalIdentifier
    {
        get
        {
            // Any kind but the exact, case-sensitive MobiControlRole (null included) with a
            // non-empty ExternalId returns ExternalId; otherwise Sid is used, with an empty Sid
            // becoming null, so a MobiControlRole with both set yields Sid.
            if (UserGroupKind != "MobiControlRole" && !string.IsNullOrEmpty(ExternalId))
            {
                return ExternalId;
            }

            return string.IsNullOrEmpty(Sid) ? null : Sid;
        }
    }
}
