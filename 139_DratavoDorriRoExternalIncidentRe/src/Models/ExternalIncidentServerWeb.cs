using System;
using System.ComponentModel.DataAnnotations;

namespace Dratavo.DorriRo.ExternalIncident.RestApi.Models;

/// <summary>
/// Contains configuration settings for connecting to an external incident management server.
/// </summary>
public record ExternalIncidentServerWeb
{
    /// <summary>
    /// [Optional] The unique reference ID for this external incident server configuration.
    /// If null, the server will generate a new ID for this configuration.
    /// </summary>
    public Guid? ReferenceId { get; init; } = null;
    
    /// <summary>
    /// The type of external incident management system to connect to.
    /// Each type may require different configuration parameters.
    /// </summary>
    public ServerTypeWeb ServerType { get; init; } = ServerTypeWeb.ServiceNow;
    
    /// <summary>
    /// [Required] The base URL of the external incident management server.
    /// This should be a valid URL (e.g., "https://customer.service-now.com").
    /// </summary>
    [Required]
    [StringLength(255, MinimumLength = 1)]
    public required string Url { get; init; }
    
    /// <summary>
    /// [Required] A friendly name for this connection that will be displayed in the DorriRo UI.
    /// </summary>
    [Required]
    [StringLength(255, MinimumLength = 1)]
    public required string ConnectionName { get; init; }
    
    /// <summary>
    /// [Required] The OAuth client ID for authentication with the external system.
    /// </summary>
    [Required]
    [StringLength(255, MinimumLength = 1)]
    public required string ClientId { get; init; }
    
    /// <summary>
    /// [Optional] An external system user id that has access
    /// Used when syncing activity information, must match a valid accessible user.
    /// If null, integration user will be used as default. 
    /// </summary>
    public string? CustomApiClientId { get; init; }
    
    /// <summary>
    /// [Optional] Token URL specific to a type of external incident system. If not specified standard path is used.
    /// </summary>
    public string? TokenUrl { get; init; }

    /// <summary>
    /// [Optional] The URL path to DorriRo Rest API used by external incident management system specialized servers.
    /// </summary>
    public string? ApiBaseUrl { get; init; }

    /// <summary>
    /// [Required] The OAuth client secret for authentication with the external system.
    /// This value will not be returned in subsequent GET requests for security reasons.
    /// </summary>
    [Required(AllowEmptyStrings = true)]
    [StringLength(255)]
    public required string ClientSecret { get; init; }
    
    /// <summary>
    /// [Optional, OUTPUT ONLY] Indicates whether this server configuration has been marked as deleted.
    /// This value is read-only and cannot be set via the API.
    /// </summary>
    public bool? IsDeleted { get; init; } = null;
}
