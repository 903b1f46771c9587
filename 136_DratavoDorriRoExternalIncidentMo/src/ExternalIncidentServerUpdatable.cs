using System;

namespace Dratavo.DorriRo.ExternalIncident.Model;

/// <summary>
/// Connection fields that can be changed after creation. Url, name, secret and deletion state are
/// init-only, so a change needs a copy made with a with expression.
/// </summary>
public record ExternalIncidentServerUpdatable
{
    /// <summary>
    /// Gets the server url.
    /// </summary>
    public required Uri Url { get; init; }

    /// <summary>
    /// Gets the identifying connection name.
    /// </summary>
    public required string ConnectionName { get; init; }

    /// <summary>
    /// Gets the AuthorizationServer credentials 'username'.
    /// </summary>
    public required string ClientId { get; set; }

    /// <summary>
    /// Gets the AuthorizationServer credentials 'password'.
    /// </summary>
    public required string ClientSecret { get; init; }

    /// <summary>
    /// Gets a value indicating whether the server is deleted or not.
    /// </summary>
    public required bool IsDeleted { get; init; }

    /// <summary>
    /// Gets the Update user id.
    /// </summary>
    public required Guid UpdateUserId { get; init; }

    /// <summary>
    /// Gets or sets the AuthorizationServer client id for custom api
    /// </summary>
    public string? CustomApiClientId { get; set; }
}
