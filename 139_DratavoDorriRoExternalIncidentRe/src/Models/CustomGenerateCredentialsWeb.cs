using System;
using System.ComponentModel.DataAnnotations;

namespace Dratavo.DorriRo.ExternalIncident.RestApi.Models;

/// <summary>
/// Asks for API client credentials for a custom external incident connection.
/// </summary>
public record CustomGenerateCredentialsWeb
{
    public Guid? ReferenceId { get; init; }

    [Required]
    public string ConnectionName { get; init; }

    [Required]
    public string Url { get; init; }
}
