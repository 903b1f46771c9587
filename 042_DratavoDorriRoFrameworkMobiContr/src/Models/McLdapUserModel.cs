/*
 * Plain LDAP user record with naming, contact, domain, kind and SID fields; it has no
 * data-contract attributes, so serializers use their default naming for each property.
 */
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models;

[ExcludeFromCodeCoverage]
public class McLdapUserModel
{
    public string Upn { get; set; }

    public string FirstName { get; set; }

    public string LastName { get; set; }

    public string MiddleName { get; set; }

    public string PhoneNumber { get; set; }
    
    public string DomainName { get; set; }

    public string DisplayName { get; set; }

    public string Kind { get; set; }

    public string Name { get; set; }

    public string EmailAddress { get; set; }

    public string Sid { get; set; }
}
