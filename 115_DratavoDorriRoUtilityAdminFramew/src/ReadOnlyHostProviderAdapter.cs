/*
 * Serves host queries through an IReadOnlyHostProvider that the factory creates lazily. Each
 * member retries creation while the provider is still null, because the factory returns null on a
 * database error. Until a provider exists, single-host lookups throw InvalidOperationException and
 * list queries return an empty list. GetValraNixUri uses the current host's URL when that host
 * overrides it, and the configured ValraNixUriParts URL otherwise.
 */
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.Framework.Configuration.Providers;
using Dratavo.DorriRo.Framework.Model;

namespace Dratavo.DorriRo.Utility.Admin.Framework;

public class ReadOnlyHostProviderAdapter : IReadOnlyHostProvider
{
    private readonly ReadOnlyHostProviderFactory _readOnlyHostProviderFactory;
    /// <summary>
    /// Stays null until a Create call succeeds; after that the same provider is kept for the
    /// lifetime of the adapter.
    /// </summary>
    private IReadOnlyHostProvider _readOnlyHostProvider;
    
    private readonly IConfigurationProvider _configurationProvider;


    public ReadOnlyHostProviderAdapter(ReadOnlyHostProviderFactory readOnlyHostProviderFactory, IConfigurationProvider configurationProvider)
    {
        _readOnlyHostProviderFactory = readOnlyHostProviderFactory;
        _configurationProvider = configurationProvider;
        // Attempted once up front; a null result here is not an error, since every member tries
        // again.
        CreateProviderIfNeeded();
    }

    public HostModel CurrentHost
    {
        get
        {
            CreateProviderIfNeeded();
            return _readOnlyHostProvider != null ? _readOnlyHostProvider.CurrentHost : throw new InvalidOperationException("Unable to resolve hosts: Failed to create a Host Provider");
        }
    }

    public IEnumerable<HostModel> GetHosts()
    {
        CreateProviderIfNeeded();
        // An empty list instead of null, so callers can enumerate the result without checking.
        return _readOnlyHostProvider?.GetHosts() ?? new List<HostModel>();
    }

    public IEnumerable<HostModel> GetHosts(bool excludeCurrent, bool excludeInactive)
    {
        CreateProviderIfNeeded();
        return _readOnlyHostProvider == null ? new List<HostModel>() : _readOnlyHostProvider.GetHosts(excludeCurrent, excludeInactive);
    }

    public HostModel GetHost(Guid id)
    {
        CreateProviderIfNeeded();
        return _readOnlyHostProvider != null ? _readOnlyHostProvider.GetHost(id) : throw new InvalidOperationException("Unable to resolve hosts: Failed to create a Host Provider");
    }

    public ValraNixUri GetValraNixUri()
    {
        string valraNixUrl;
        // CurrentHost throws while no provider can be created, so this method throws too before
        // configuration is read. With a provider, a null current host or a host without the
        // override falls back to configuration.
        if (CurrentHost != null && CurrentHost.OverrideValraNixUrl)
        {
            valraNixUrl = CurrentHost.Url;
        }
        else
        {
            var valraNixConfig = _configurationProvider.ReadConfiguration<ValraNixUriParts>();
            valraNixUrl = valraNixConfig.Url;
        }

        
        return new ValraNixUri
        {
                Uri = valraNixUrl
        };
    }

    /// <summary>
    /// Calls the factory again on every use for as long as the result stays null.
    /// </summary>
    private void CreateProviderIfNeeded()
    {
        if (_readOnlyHostProvider == null)
        {
            _readOnlyHostProvider = _readOnlyHostProviderFactory.Create();
        }
    }
}
