namespace Dratavo.DorriRo.ExternalIncident.Model;

/// <summary>
/// Asks for API client credentials for a custom external incident connection.
/// </summary>
public record CustomGenerateCredentialsRequest
{
    public Guid? ReferenceId { get; set; }

    public string ConnectionName { get; set; }

    public Uri Url { get; set; }
}

/// <summary>
/// The API client credentials generated for a custom connection, and where to use them.
/// </summary>
public record CustomGenerateCredentialsResponse
{
    public Guid ReferenceId { get; set; }

    public string ClientId { get; set; }

    public string ClientSecret { get; set; }

    public string ApiBaseUrl { get; set; }

    public string TokenUrl { get; set; }
}
