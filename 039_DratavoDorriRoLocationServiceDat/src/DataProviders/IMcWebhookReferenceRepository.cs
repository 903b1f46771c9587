namespace Dratavo.DorriRo.LocationService.Database.Access.DataProviders;

/// <summary>
/// Responsible for fetching the current reference id for the MC Webhook data provider.
/// </summary>
public interface IMcWebhookReferenceRepository
{
    /// <summary>
    /// Gets the reference id of the MC Webhook data provider.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task<Guid?> GetMcWebhookReferenceId(CancellationToken cancellationToken = default);
}
