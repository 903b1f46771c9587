/*
 * Builds a ReadOnlyHostProvider from the injected host data provider, configuration manager,
 * HostConfig and configuration provider. A SqlException thrown while constructing it is logged and
 * turned into a null result, and other exceptions propagate. ReadOnlyHostProviderAdapter treats
 * null as "try again on the next call".
 */
using System.Globalization;
using log4net;
using Microsoft.Data.SqlClient;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.Framework.Configuration.Providers;
using Dratavo.DorriRo.Framework.Core.Configuration;
using Dratavo.DorriRo.Service.SystemManagement.Database.Interface;
using Dratavo.DorriRo.Service.SystemManagement.RestApi.Providers;

namespace Dratavo.DorriRo.Utility.Admin.Framework;

public class ReadOnlyHostProviderFactory
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(ReadOnlyHostProviderFactory));

    private readonly IHostDataProviderEx _hostDataProvider;

    private readonly IConfigurationManager _configurationManager;

    private readonly HostConfig _hostConfig;

    private readonly IConfigurationProvider _configurationProvider;

    public ReadOnlyHostProviderFactory(IHostDataProviderEx hostDataProvider,
        IConfigurationManager configurationManager,
        HostConfig hostConfig,
        IConfigurationProvider configurationProvider)
    {
        _hostDataProvider = hostDataProvider;
        _configurationManager = configurationManager;
        _hostConfig = hostConfig;
        _configurationProvider = configurationProvider;
    }

    /// <summary>
    /// Virtual, so a derived factory can return a different provider or a null result.
    /// </summary>
    public virtual IReadOnlyHostProvider Create()
    {
        try
        {
            return new ReadOnlyHostProvider(_hostDataProvider, _configurationManager, _hostConfig, _configurationProvider);
        }
        catch (SqlException ex)
        {
            // The formatted message names the interface type, and passing the exception as the
            // second argument lets log4net record its details next to the message.
            Log.Error(string.Format(CultureInfo.InvariantCulture, "Failed to create {0}.", typeof(IReadOnlyHostProvider)), ex);
        }

        return null;
    }
}
