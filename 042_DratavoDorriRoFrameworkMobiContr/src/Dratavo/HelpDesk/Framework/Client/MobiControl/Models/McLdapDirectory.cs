using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Dratavo.HelpDesk.Framework.Client.MobiControl.Models;

/// <summary>
/// Represents the MobiControl LDAP directory model.
/// </summary>
[ExcludeFromCodeCoverage]
[Serializable]
[DataContract]
public class McLdapDirectory
{
    /// <summary>
    /// Gets or sets the reference identifier.
    /// </summary>
    [DataMember(Name = "ReferenceId")]
    public string? ReferenceId { get; set; }

    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    [DataMember(Name = "Name")]
    public string? Name { get; set; }

    /// <summary>
    /// Gets or sets the directory kind.
    /// </summary>
    [DataMember(Name = "DirectoryKind")]
    public ContextProviderType DirectoryKind { get; set; }

    /// <summary>
    /// Gets or sets the server.
    /// </summary>
    [DataMember(Name = "Server")]
    public string? Server { get; set; }

    /// <summary>
    /// Gets or sets the port.
    /// </summary>
    [DataMember(Name = "Port")]
    public int Port { get; set; }
}
