/*
 * Finds, creates and maintains the data providers behind MobiControl webhooks, keeping the webhook
 * reference id in each provider's Description. GetOrCreateProvider matches a provider by its
 * MobiControl credential key or creates one. It fills in a missing reference and regenerates
 * credentials that fail the validity check. CheckOrResetCredentialAge renews credentials older
 * than the refresh interval, which is read from config replaced on each change.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Dratavo.DorriRo.LocationService.Database.Access.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.MobiControl;

namespace Dratavo.DorriRo.LocationService.Integration.ManagementService.MobiControl;

internal class WebhookDataProviderManager : IWebhookDataProviderManager
{
    /// <summary>
    /// URL given to every provider this class creates.
    /// </summary>
    internal const string UrlPlaceholder = "https://ignorethisurl.com";

    private readonly IDataProviderRepository _repository;
    private readonly IMcWebhookReferenceRepository _webhookReferenceRepository;
    private readonly TimeProvider _timeProvider;
    private readonly ILogger<WebhookDataProviderManager> _logger;
    private MobiControlLocationWebhookConfig _config;

    public WebhookDataProviderManager(
        IDataProviderRepository repository,
        IMcWebhookReferenceRepository webhookReferenceRepository,
        TimeProvider timeProvider,
        IOptionsMonitor<MobiControlLocationWebhookConfig> config,
        ILogger<WebhookDataProviderManager> logger)
    {
        _repository = repository;
        _webhookReferenceRepository = webhookReferenceRepository;
        _timeProvider = timeProvider;
        _config = config.CurrentValue;
        config.OnChange(s => _config = s);
        _logger = logger;
    }

    public async Task<DataProvider> GetOrCreateProvider(Guid mcInstallationId, IList<DataProvider> mcProviders, CancellationToken cancellationToken)
    {
        // A provider matches when its MobiControl credential key equals the installation GUID
        // text, ignoring case. Providers without that credential get a null Value from the default
        // pair, so they never match.
        var provider = mcProviders.FirstOrDefault(p => string.Equals(p.Credentials.FirstOrDefault(c => c.Key == CredentialType.Mobicontrol).Value?.Key, mcInstallationId.ToString(), StringComparison.OrdinalIgnoreCase));
        // The reference is taken from the first provider in the list with any Description, not
        // only the matching one, so a new provider inherits its siblings' reference.
        var referenceId = mcProviders.FirstOrDefault(p => p.Description is not null)?.Description;
        _logger.LogDebug("ReferenceId for existing MC DataProvider: {ReferenceId}", referenceId);

        if (provider is null)
        {
            _logger.LogDebug("DataProvider doesn't exist, creating new provider.");
            provider = await CreateNewProvider(mcInstallationId, referenceId, cancellationToken);
            // The reference repository is consulted for a new provider only when no sibling
            // supplied a reference.
            if (string.IsNullOrEmpty(referenceId))
            {
                await TryRecoverReferenceId(provider, cancellationToken);
            }

            return provider;
        }

        // An existing provider with a blank Description gets the same recovery attempt before its
        // credential is checked.
        if (string.IsNullOrWhiteSpace(provider.Description))
        {
            await TryRecoverReferenceId(provider, cancellationToken);
        }

        // A credential that is missing or has a blank secret is regenerated, and the same provider
        // object is returned carrying the new credential.
        if (provider.IsProviderCredentialValid(out _))
        {
            _logger.LogDebug("DataProvider already exists for MobiControl installation {McInstallationId}, skipping...", mcInstallationId);
            return provider;
        }

        _logger.LogDebug(
            "DataProvider for MobiControl installation {McInstallationId} already exists, but credentials are invalid. Recreating",
            mcInstallationId);

        await ResetCredential(provider, cancellationToken);

        return provider;
    }

    public async Task SetProviderReference(DataProvider provider, Guid webhookReferenceId, CancellationToken cancellationToken)
    {
        var reference = webhookReferenceId.ToString();
        
        // Comparing first skips the repository write when the stored reference already matches,
        // ignoring case.
        if (string.Equals(provider.Description, reference, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        provider.Description = reference;

        await _repository.Update(provider, cancellationToken);
    }

    public async Task<bool> CheckOrResetCredentialAge(DataProvider provider, CancellationToken cancellationToken)
    {
        // Returns true only for a valid credential modified within the interval. With the default
        // 720 hours, a credential modified 31 days ago (744 hours) is reset and false is returned.
        if (provider.IsProviderCredentialValid(out var providerCredential)
            && _timeProvider.GetUtcNow().UtcDateTime - providerCredential.ModifiedDate <= TimeSpan.FromHours(_config.CredentialRefreshIntervalHours))
        {
            return true;
        }

        _logger.LogDebug("DataProvider {DataProviderId} has old or invalid credentials. Will reset them", provider.Id);
        await ResetCredential(provider, cancellationToken);
        return false;
    }

    private async Task ResetCredential(DataProvider provider, CancellationToken cancellationToken)
    {
        var resetCredentials = await _repository.RegenerateCredentials(provider, cancellationToken);

        // SingleOrDefault throws if more than one MobiControl credential comes back. If none comes
        // back, the in-memory provider keeps its old credential.
        var newCredential = resetCredentials.SingleOrDefault(c => c.CredentialType == CredentialType.Mobicontrol);
        if (newCredential is not null)
        {
            provider.Credentials[CredentialType.Mobicontrol] = newCredential;
        }
    }

    private async Task<DataProvider> CreateNewProvider(Guid mcInstallationId, string? referenceId, CancellationToken cancellationToken)
    {
        // The key is the installation GUID, which is the value GetOrCreateProvider matches on. The
        // secret starts empty.
        var credentials = new Dictionary<CredentialType, DataProviderCredential>
        {
            { CredentialType.Mobicontrol, new DataProviderCredential(CredentialType.Mobicontrol, mcInstallationId.ToString(), string.Empty) }
        };

        var newProvider = new DataProvider($"MC Data Provider {mcInstallationId}", referenceId, DataProviderType.MobiControl, UrlPlaceholder, credentials)
        {
            CreatedBy = Guid.Empty,
            ModifiedBy = Guid.Empty,
        };

        var newId = await _repository.Create(newProvider, cancellationToken);
        _logger.LogDebug("Data Provider created for MobiControl installation {McInstallationId}", mcInstallationId);
        return await _repository.GetById(newId, cancellationToken);
    }

    private async Task TryRecoverReferenceId(DataProvider provider, CancellationToken cancellationToken)
    {
        var referenceId = await _webhookReferenceRepository.GetMcWebhookReferenceId(cancellationToken);
        if (referenceId == null)
        {
            _logger.LogDebug("No existing webhook ReferenceId found in MC DB view for provider {ProviderId}.", provider.Id);
            return;
        }

        _logger.LogDebug("Recovered ReferenceId {ReferenceId} from MC DB view for provider {ProviderId}. Persisting.", referenceId, provider.Id);
        // The recovered id is set on the in-memory provider as well as persisted, so the caller
        // sees it without reloading.
        provider.Description = referenceId.Value.ToString();
        await _repository.UpdateReferenceId(provider.Id, provider.Description, cancellationToken);
    }
}
